/*
 * Converts object graphs between DTO and domain classes by reflection, starting from Map. Map
 * opens or joins a per-thread scope whose identity table keeps shared references and cycles
 * intact. Convert then sends each value to a rebuilt list, passes it through as is, parses it as
 * an enum by name, or hands it to MapObject. MapObject picks a concrete target type, creates and
 * registers the target, and runs a cached plan of per-property steps that BuildPlan assembles from
 * BuildReader's rules. The two type caches are static and shared by all threads; the identity
 * table lasts only as long as the outermost scope.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Presentation.Otis
{
    /// <summary>
    /// The reflective engine behind all assemblers: copies properties by name between DTOs and domain objects;
    /// an entity reference travels in a DTO as XxxId / XxxIds and is loaded on the way back.
    /// An instance is a batch scope: inside it each source object is mapped once per target type.
    /// </summary>
    internal sealed class ObjectMapper : IDisposable
    {
        /// <summary>
        /// Exact namespace of DTO types; a type in a sub-namespace of it does not count as a DTO.
        /// </summary>
        private const string DtoNamespace = "Brarovo.Card.Presentation.DTO";
        /// <summary>
        /// Domain types live in this namespace or in any namespace below it, as IsDomain checks.
        /// </summary>
        private const string DomainNamespace = "Brarovo.Card.Domain";
        /// <summary>
        /// Key set in Exception.Data on an already wrapped mapping error, so enclosing MapObject
        /// frames rethrow it unchanged instead of wrapping it again.
        /// </summary>
        private const string MappingErrorKey = "Otis.MappingError";
        /// <summary>
        /// Public instance members only, used both for target properties and for source getters.
        /// </summary>
        private const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>What a property reader returns when the target property keeps its value.</summary>
        private static readonly object Skip = new object();

        /// <summary>
        /// Property plans per runtime source and target type pair; each entry pairs a property
        /// name, used in error messages, with the step that fills it. A race can build a plan
        /// twice, but GetOrAdd keeps only one.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, Type>, KeyValuePair<string, Action<object, object>>[]> Plans =
            new ConcurrentDictionary<Tuple<Type, Type>, KeyValuePair<string, Action<object, object>>[]>();

        /// <summary>
        /// Caches FindConcreteType per runtime source type and declared target type, so each pair
        /// scans an assembly only once.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, Type>, Type> ConcreteTypes =
            new ConcurrentDictionary<Tuple<Type, Type>, Type>();

        /// <summary>
        /// The scope open on this thread; MapObject reads its identity table, so it may only run
        /// inside BeginScope.
        /// </summary>
        [ThreadStatic]
        private static ObjectMapper current;

        /// <summary>
        /// Per source object, matched by reference, the target built for each target type; weak
        /// keys keep the table from holding source objects alive.
        /// </summary>
        private readonly ConditionalWeakTable<object, Dictionary<Type, object>> mapped =
            new ConditionalWeakTable<object, Dictionary<Type, object>>();

        /// <summary>
        /// Number of BeginScope calls currently sharing this instance.
        /// </summary>
        private int depth;

        private ObjectMapper()
        {
        }

        /// <summary>Opens the thread's batch scope, or joins the open one.</summary>
        internal static IDisposable BeginScope()
        {
            // Nested calls on one thread join the same instance, so an outer scope around many Map
            // calls lets a shared source object map to one shared target across all of them.
            if (current == null)
            {
                current = new ObjectMapper();
            }
            current.depth++;
            return current;
        }

        public void Dispose()
        {
            // Only the dispose that takes depth from 1 to 0 clears the thread's scope, and its
            // identity table with it; extra disposes at depth 0 do nothing.
            if (depth > 0 && --depth == 0 && current == this)
            {
                current = null;
            }
        }

        /// <summary>Maps a source object (or collection) to the declared target type; null maps to null.</summary>
        internal static object Map(object source, Type targetType)
        {
            // Returns before any scope is opened, so a null source allocates nothing.
            if (source == null)
            {
                return null;
            }
            // Joins an outer scope if one is open; otherwise opens its own and closes it around
            // this one conversion.
            using (BeginScope())
            {
                return Convert(source, targetType);
            }
        }

        private static bool IsDto(Type type)
        {
            return type.Namespace == DtoNamespace;
        }

        private static bool IsDomain(Type type)
        {
            // The trailing dot stops a sibling namespace that merely begins with the same text
            // from counting as domain.
            return type.Namespace != null
                && (type.Namespace == DomainNamespace || type.Namespace.StartsWith(DomainNamespace + ".", StringComparison.Ordinal));
        }

        private static bool IsEntity(Type type)
        {
            // Accepts null because BuildReader passes a null element type for properties that are
            // not collections.
            return type != null && typeof(IEntity).IsAssignableFrom(type);
        }

        private static bool IsGuid(Type type)
        {
            return type == typeof(Guid) || type == typeof(Guid?);
        }

        /// <summary>Any IEnumerable&lt;T&gt; except strings.</summary>
        private static bool IsCollection(Type type)
        {
            // String is excluded because it implements IEnumerable<char>.
            return type != typeof(string) && ElementType(type) != null;
        }

        private static Type ElementType(Type type)
        {
            // Takes the first generic IEnumerable<> among the type's interfaces and returns its T,
            // or null when there is none.
            Type enumerable = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }

        /// <summary>
        /// Whether a property of declared type source can feed one of declared type target. Nested DTO/domain classes
        /// need not share a name (a domain AccountableCounter maps to a DTO Counter).
        /// </summary>
        private static bool CanConvert(Type source, Type target)
        {
            // A collection only feeds another collection, with element types checked recursively;
            // for example List<Guid> to IList<Guid?> passes because Guid matches Guid? once
            // unwrapped.
            if (IsCollection(target) || IsCollection(source))
            {
                return IsCollection(target) && IsCollection(source) && CanConvert(ElementType(source), ElementType(target));
            }
            // Nullable wrappers are removed on both sides, so int? feeds int and back; a null
            // source value is skipped later rather than set.
            Type s = Nullable.GetUnderlyingType(source) ?? source;
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            // Any enum pairs with any enum because Convert matches them by member name, and any
            // DTO class pairs with any domain class in either direction.
            return t.IsAssignableFrom(s) || (s.IsEnum && t.IsEnum) || (IsDto(s) && IsDomain(t)) || (IsDomain(s) && IsDto(t));
        }

        private static object Convert(object value, Type targetType)
        {
            // Unwraps Nullable so a Guid? or enum? target is handled like its underlying type; the
            // boxed result still fits the nullable property.
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (IsCollection(type) && value is IEnumerable)
            {
                // Collections are rebuilt before the pass-through check, so the target never
                // shares the source's list even when the types match.
                return BuildCollection((IEnumerable)value, type);
            }
            if (type.IsInstanceOfType(value))
            {
                // A value already of the target type passes through as the same reference, for
                // example a string, a Guid, or a domain object assigned to a property of its own
                // type.
                return value;
            }
            if (type.IsEnum && value is Enum)
            {
                // Converts by member name, so a source member Banned becomes the target's Banned
                // whatever the numbers; a name the target lacks makes Enum.Parse throw, and
                // MappingError reports it.
                return Enum.Parse(type, value.ToString());
            }
            // Anything else is an object to build, for example a domain object becoming a DTO.
            return MapObject(value, type);
        }

        /// <summary>A new List of the element type of converted items.</summary>
        private static object BuildCollection(IEnumerable items, Type collectionType)
        {
            // The declared collection type supplies only the element type; the result is always a
            // List of that element type.
            Type elementType = ElementType(collectionType);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (object item in items)
            {
                // Null items stay for reference and nullable element types but are dropped for
                // plain value types, so a source list holding a null comes out one item shorter
                // when mapped to List<Guid>.
                if (item != null)
                {
                    list.Add(Convert(item, elementType));
                }
                else if (!elementType.IsValueType || Nullable.GetUnderlyingType(elementType) != null)
                {
                    list.Add(null);
                }
            }
            return list;
        }

        private static object MapObject(object source, Type declaredType)
        {
            Type sourceType = source.GetType();
            // The concrete type may be a subclass of the declared one, found by name, so a derived
            // source keeps a derived counterpart.
            Type targetType = ConcreteTypes.GetOrAdd(Tuple.Create(sourceType, declaredType), key => FindConcreteType(key.Item1, key.Item2));
            // Relies on the scope opened by Map; the source's per-target-type entry is created on
            // first use.
            Dictionary<Type, object> targets = current.mapped.GetOrCreateValue(source);
            object target;
            // A source already mapped to this target type in the scope returns that target, which
            // is how shared references and cycles resolve.
            if (targets.TryGetValue(targetType, out target))
            {
                return target;
            }
            // Passing true allows a non-public parameterless constructor to be used.
            target = Activator.CreateInstance(targetType, true);
            // Registered before any property is filled, so a cycle back to this source returns the
            // partly built target instead of recursing forever.
            targets[targetType] = target;
            // Each step reads one target property's value from the source and sets it.
            foreach (KeyValuePair<string, Action<object, object>> step in Plans.GetOrAdd(Tuple.Create(sourceType, targetType), key => BuildPlan(key.Item1, key.Item2)))
            {
                try
                {
                    step.Value(source, target);
                }
                catch (Exception ex) when (!ex.Data.Contains(MappingErrorKey))
                {
                    // Only the innermost failing step wraps the error, naming its own source,
                    // target and property; outer frames see the key in Data and let the error
                    // pass, so a failure deep inside a nested object keeps that object's property
                    // in the message.
                    throw MappingError(sourceType, targetType, step.Key, ex);
                }
            }
            return target;
        }

        private static Exception MappingError(Type sourceType, Type targetType, string property, Exception ex)
        {
            // Setter invocation and reflective property reads wrap the exceptions they raise in
            // TargetInvocationException, so the inner exception supplies the message.
            Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            // For example "Cannot map A -> B, property Name: " followed by the cause's message; a
            // null property drops the property part.
            var error = new InvalidOperationException(
                string.Format("Cannot map {0} -> {1}{2}: {3}", sourceType.FullName, targetType.FullName,
                    property == null ? string.Empty : ", property " + property, cause.Message),
                cause);
            // Tags the error so the filter in MapObject lets it pass enclosing frames untouched.
            error.Data[MappingErrorKey] = true;
            return error;
        }

        /// <summary>
        /// The type of the source's runtime simple name among the target's DTO / domain types, when it is
        /// assignable to the declared target type; otherwise the declared type.
        /// </summary>
        private static Type FindConcreteType(Type sourceType, Type declaredType)
        {
            // Scans only the declared type's assembly for a closed, non-abstract type with the
            // source's simple name that the declared type accepts, in the declared namespace or,
            // for domain types, any domain namespace, and prefers same-namespace matches. For
            // example, a DTO X mapped to a declared domain base Y yields a domain X deriving from
            // Y when one exists, and Y itself otherwise.
            return declaredType.Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && t.Name == sourceType.Name && declaredType.IsAssignableFrom(t)
                    && (t.Namespace == declaredType.Namespace || (IsDomain(t) && IsDomain(declaredType))))
                .OrderBy(t => t.Namespace == declaredType.Namespace ? 0 : 1)
                .FirstOrDefault() ?? declaredType;
        }

        private static KeyValuePair<string, Action<object, object>>[] BuildPlan(Type sourceType, Type targetType)
        {
            var steps = new List<KeyValuePair<string, Action<object, object>>>();
            // Every public, non-indexed target property is considered, including one with a
            // private setter, since GetSetMethod(true) also returns non-public setters.
            foreach (PropertyInfo property in targetType.GetProperties(Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                MethodInfo setter = property.GetSetMethod(true);
                if (setter == null)
                {
                    // A property with no setter at all cannot be filled and gets no step.
                    continue;
                }
                // When no rule finds a source for the property, no step is planned and the
                // property keeps the value its constructor gave it.
                Func<object, object> read = BuildReader(sourceType, property.Name, property.PropertyType);
                if (read != null)
                {
                    steps.Add(new KeyValuePair<string, Action<object, object>>(property.Name, (source, target) =>
                    {
                        object value = read(source);
                        // Skip leaves the current value in place, so a null from the source never
                        // overwrites a target's default.
                        if (value != Skip)
                        {
                            setter.Invoke(target, new[] { value });
                        }
                    }));
                }
            }
            return steps.ToArray();
        }

        /// <summary>How a target property gets its value from a source of this type; null when it cannot.</summary>
        private static Func<object, object> BuildReader(Type sourceType, string name, Type type)
        {
            PropertyInfo same = Readable(sourceType, name);
            // A same-named property with a convertible type is tried first and wins over the id
            // rules below.
            if (same != null && CanConvert(same.PropertyType, type))
            {
                // An Id equal to Guid.Empty is skipped so the target keeps the Id its constructor
                // set; other Guid properties are copied even when empty.
                bool isId = name == "Id" && type == typeof(Guid);
                return source =>
                {
                    object value = same.GetValue(source);
                    return value == null || (isId && (Guid)value == Guid.Empty) ? Skip : Convert(value, type);
                };
            }

            // Domain -> DTO: XxxId from the entity Xxx, XxxIds from the entities Xxxs.
            PropertyInfo reference = IsGuid(type) && name.Length > 2 && name.EndsWith("Id", StringComparison.Ordinal)
                ? Readable(sourceType, name.Substring(0, name.Length - 2))
                : null;
            // For example, a Guid or Guid? target ServiceId with a source entity property Service
            // reads Service.Id, and a null Service leaves ServiceId unchanged; the length check
            // keeps a bare Id from looking for an empty name.
            if (reference != null && IsEntity(reference.PropertyType))
            {
                return source =>
                {
                    var entity = (IEntity)reference.GetValue(source);
                    return entity == null ? Skip : (object)entity.Id;
                };
            }
            // Needs at least one character before Ids, and finds the source by replacing Ids with
            // s, so AccessorGroupIds reads AccessorGroups.
            bool isIds = IsCollection(type) && IsGuid(ElementType(type)) && name.Length > 3 && name.EndsWith("Ids", StringComparison.Ordinal);
            PropertyInfo references = isIds
                ? Readable(sourceType, name.Substring(0, name.Length - 3) + "s")
                : null;
            // The source must be a collection of entities; OfType drops its null items before
            // their ids are collected into a new list.
            if (references != null && IsCollection(references.PropertyType) && IsEntity(ElementType(references.PropertyType)))
            {
                return source =>
                {
                    var entities = (IEnumerable)references.GetValue(source);
                    return entities == null ? Skip : BuildCollection(entities.OfType<IEntity>().Select(entity => (object)entity.Id), type);
                };
            }

            // DTO -> domain: the entity Xxx loaded by XxxId, the entities Xxxs loaded by XxxIds.
            PropertyInfo id = IsEntity(type) ? Readable(sourceType, name + "Id") : null;
            // For example, a target entity Organization with a Guid OrganizationId on the source
            // is loaded by that id, and an empty id or a null load result leaves the property
            // unchanged.
            if (id != null && IsGuid(id.PropertyType))
            {
                return source => Load(type, id.GetValue(source)) ?? Skip;
            }
            Type elementType = IsCollection(type) ? ElementType(type) : null;
            // Only a final s is removed before Ids is appended, so Organizations looks for
            // OrganizationIds; a non-collection property has a null element type and never
            // matches.
            PropertyInfo ids = IsEntity(elementType) && name.EndsWith("s", StringComparison.Ordinal)
                ? Readable(sourceType, name.Substring(0, name.Length - 1) + "Ids")
                : null;
            // Ids that load to null are dropped, so the resulting list can be shorter than the id
            // list.
            if (ids != null && IsCollection(ids.PropertyType) && IsGuid(ElementType(ids.PropertyType)))
            {
                return source =>
                {
                    var values = (IEnumerable)ids.GetValue(source);
                    return values == null
                        ? Skip
                        : BuildCollection(values.Cast<object>().Select(value => Load(elementType, value)).Where(entity => entity != null), type);
                };
            }
            // No rule applies, and BuildPlan plans no step for this property.
            return null;
        }

        private static PropertyInfo Readable(Type type, string name)
        {
            // Only properties with a public getter and no index parameters count as readable.
            return type.GetProperties(Instance)
                .FirstOrDefault(p => p.Name == name && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0);
        }

        private static object Load(Type type, object id)
        {
            // Accepts a boxed Guid or Guid?, since a boxed nullable is either a Guid or null; any
            // other value gives null.
            var guid = id as Guid?;
            // A missing or empty id returns null without asking the entities manager.
            if (guid == null || guid.Value == Guid.Empty)
            {
                return null;
            }
            // The entity is looked up by type and id through the current EntitiesManager, and its
            // result is returned as is.
            return Domain.BO.EntitiesManager.Current.GetById(type, guid.Value);
        }
    }
}
