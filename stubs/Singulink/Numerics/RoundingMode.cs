// Plain stand-in for the decimal library's RoundingMode: only the members that src/ and BigDecimal use.
namespace Singulink.Numerics
{
    /// <summary>
    /// How a value is rounded when digits are dropped. The "Midpoint" modes round to the nearest
    /// value and only say where an exact half goes; the others always go the named way.
    /// </summary>
    public enum RoundingMode
    {
        MidpointToEven,
        MidpointAwayFromZero,
        MidpointToZero,
        MidpointToPositiveInfinity,
        MidpointToNegativeInfinity,
        ToZero,
        AwayFromZero,
        ToPositiveInfinity,
        ToNegativeInfinity,
    }
}
