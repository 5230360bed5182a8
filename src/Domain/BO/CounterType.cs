/*
 * A counter type. Counters are found by its Code. IsTextValue makes ToString show text, MaxValue
 * caps growth in CountersUtil.GetLeftMaxValue, and Period makes validated values reset.
 */
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO
{
    public class CounterType : RevisionEntity
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public bool IsTextValue { get; set; }

        public decimal? MaxValue { get; set; }

        public IntervalType? Period { get; set; }

        public override void Update(IUpdatable source)
        {
            var other = (CounterType)source;
            Name = other.Name;
            Code = other.Code;
            IsTextValue = other.IsTextValue;
            MaxValue = other.MaxValue;
            Period = other.Period;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
