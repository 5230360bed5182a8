using System.Collections.Generic;

namespace Brarovo.Card.Presentation.Otis
{
    /// <summary>Maps source objects (DTO or domain) to their counterparts.</summary>
    public interface IAssembler<TTarget, TSource>
    {
        TTarget AssembleFrom(TSource source);

        List<TTarget> AssembleFrom(IEnumerable<TSource> sources);
    }
}
