/*
 * Hands out assemblers that turn a source object, or a sequence of sources, into a target type by
 * passing each call on to the static OtisHelper.
 */
using System.Collections.Generic;
using Brarovo.Card.Presentation.Otis;

namespace Brarovo.Card.Presentation.Assembler
{
    /// <summary>Gives the assembler of a DTO/domain pair.</summary>
    public class AssemblerLocator
    {
        public IAssembler<TTarget, TSource> GetAssembler<TTarget, TSource>()
        {
            // A new wrapper with no fields is returned on every call, so callers can keep or drop
            // it freely.
            return new ReflectiveAssembler<TTarget, TSource>();
        }

        private sealed class ReflectiveAssembler<TTarget, TSource> : IAssembler<TTarget, TSource>
        {
            public TTarget AssembleFrom(TSource source)
            {
                return OtisHelper.AssembleFrom<TTarget, TSource>(source);
            }

            public List<TTarget> AssembleFrom(IEnumerable<TSource> sources)
            {
                return OtisHelper.AssembleFrom<TTarget, TSource>(sources);
            }
        }
    }
}
