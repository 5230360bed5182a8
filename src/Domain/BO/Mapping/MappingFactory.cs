/*
 * Builds the NHibernate mapping for every entity type in this assembly by convention. Type
 * predicates choose entities, roots and collection kinds, and the BeforeMap hooks then set ids,
 * eager loading, discriminators and column or table names. CompileMappingFor turns the entity
 * types found by reflection into one HbmMapping.
 */
using System;
using System.Linq;
using System.Reflection;
using Brarovo.Card.Domain.BO.DB;
using NHibernate;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace Brarovo.Card.Domain.BO.Mapping
{
    /// <summary>
    /// Maps every entity by convention: assigned Guid ids, eager loading, one table per class
    /// hierarchy, owned parts as cascading one-to-many and lists of other entities as many-to-many.
    /// </summary>
    public static class MappingFactory
    {
        public static HbmMapping Create()
        {
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((type, declared) => IsEntity(type));
            // A root is an entity whose base type is not one, such as a direct subclass of
            // BaseEntity or RevisionEntity.
            mapper.IsRootEntity((type, declared) => IsEntity(type) && !IsEntity(type.BaseType));
            mapper.IsTablePerClassHierarchy((type, declared) => IsEntity(type));
            mapper.IsOneToMany((member, declared) => IsEntity(ElementType(member)) && !IsRevisioned(ElementType(member)));
            // Lists of revisioned entities become many-to-many, so they are kept in a join table
            // and not cascaded.
            mapper.IsManyToMany((member, declared) => IsRevisioned(ElementType(member)));

            mapper.BeforeMapClass += (inspector, type, map) =>
            {
                map.Id(id => id.Generator(Generators.Assigned));
                map.Lazy(false);
                // A discriminator column is added when the class is abstract or when any type in
                // its assembly derives from it directly.
                if (type.IsAbstract || type.Assembly.GetTypes().Any(sub => sub.BaseType == type))
                {
                    map.Discriminator(d => d.Column("Discriminator"));
                }
            };
            mapper.BeforeMapSubclass += (inspector, type, map) => map.Lazy(false);
            mapper.BeforeMapManyToOne += (inspector, member, map) =>
            {
                map.Lazy(LazyRelation.NoLazy);
                map.Fetch(FetchKind.Select);
                // For example, the property Service declared on ScheduledTask gets the foreign key
                // column ScheduledTaskServiceId.
                map.Column(member.LocalMember.DeclaringType.Name + member.LocalMember.Name + "Id");
            };
            mapper.BeforeMapBag += (inspector, member, map) =>
            {
                var property = member.LocalMember;
                Type element = ElementType(property);
                map.Lazy(CollectionLazy.NoLazy);
                map.Fetch(CollectionFetchMode.Select);
                // An element with an Owner property whose type accepts this class is an owned
                // part. Its key column is named after the class declaring Owner, the collection is
                // inverse so the part's Owner side writes that key, and every operation cascades.
                PropertyInfo owner = element == null ? null : element.GetProperties()
                    .FirstOrDefault(p => p.Name == "Owner" && p.PropertyType.IsAssignableFrom(property.ReflectedType));
                if (owner != null)
                {
                    map.Key(key => key.Column(owner.DeclaringType.Name + "OwnerId"));
                    map.Inverse(true);
                    map.Cascade(Cascade.All);
                }
                else if (IsEntity(element) && !IsRevisioned(element))
                {
                    // Other non-revisioned entities get a key named from the declaring type and
                    // property, with cascade but not inverse.
                    map.Key(key => key.Column(property.DeclaringType.Name + property.Name + "OwnerId"));
                    map.Cascade(Cascade.All);
                }
                else
                {
                    // Revisioned entities and plain values use a join table keyed by OwnerId. For
                    // example, Service.ExternalMapping gives the table ServiceExternalMapping,
                    // with its strings in Value.
                    map.Table(property.DeclaringType.Name + property.Name);
                    map.Key(key => key.Column("OwnerId"));
                }
            };
            mapper.BeforeMapManyToMany += (inspector, member, map) => map.Column("ElementId");
            mapper.BeforeMapElement += (inspector, member, map) => map.Column("Value");
            // ErrorText is stored as a character large object rather than a plain string column.
            mapper.Class<ExternalServiceRequest>(map => map.Property(request => request.ErrorText, property => property.Type(NHibernateUtil.StringClob)));

            var entities = typeof(MappingFactory).Assembly.GetTypes().Where(IsEntity);
            return mapper.CompileMappingFor(entities);
        }

        private static bool IsEntity(Type type)
        {
            return type != null && typeof(BaseEntity).IsAssignableFrom(type)
                   && type != typeof(BaseEntity) && type != typeof(RevisionEntity);
        }

        private static bool IsRevisioned(Type type)
        {
            return IsEntity(type) && typeof(IRevisionEntity).IsAssignableFrom(type);
        }

        private static Type ElementType(MemberInfo member)
        {
            var property = member as PropertyInfo;
            // Members that are not generic properties have no element type; IList<Strategy> gives
            // Strategy.
            if (property == null || !property.PropertyType.IsGenericType)
            {
                return null;
            }
            return property.PropertyType.GetGenericArguments()[0];
        }
    }
}
