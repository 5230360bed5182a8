/*
 * Exposes an owner's counters, typed to a subclass of AbstractCounter.
 */
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO
{
    /// <summary>Something that holds counters.</summary>
    public interface ICountable<TCounter>
        where TCounter : AbstractCounter
    {
        IList<TCounter> Counters { get; }
    }
}
