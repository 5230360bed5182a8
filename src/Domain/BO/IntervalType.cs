/*
 * Calendar period lengths, from Day up to Year.
 */
namespace Brarovo.Card.Domain.BO
{
    public enum IntervalType
    {
        Day,
        Week,
        Month,
        Year
    }
}
