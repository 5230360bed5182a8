using System;
using System.Collections.Generic;

namespace Brarovo.Card.Presentation.Otis
{
    /// <summary>Entry points of the mapping: properties copied by name, entity references as their ids.</summary>
    public static class OtisHelper
    {
        /// <summary>
        /// A scope in which each source object is mapped once, so shared and cyclic references map to the same
        /// target. Per thread; a nested scope joins the outer one.
        /// </summary>
        public static IDisposable InBatch()
        {
            return ObjectMapper.BeginScope();
        }

        public static TTarget AssembleFrom<TTarget, TSource>(TSource source)
        {
            object result = ObjectMapper.Map(source, typeof(TTarget));
            return result == null ? default(TTarget) : (TTarget)result;
        }

        public static List<TTarget> AssembleFrom<TTarget, TSource>(IEnumerable<TSource> sources)
        {
            var result = new List<TTarget>();
            if (sources == null)
            {
                return result;
            }
            using (InBatch())
            {
                foreach (TSource source in sources)
                {
                    result.Add(AssembleFrom<TTarget, TSource>(source));
                }
            }
            return result;
        }
    }
}
