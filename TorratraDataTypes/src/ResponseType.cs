/*
 * Three response kinds valued 0 to 2 in order; an unset value is Standard.
 */
namespace Torratra.DataTypes
{
    public enum ResponseType
    {
        Standard,
        StdTerminated,
        SpecifiedLength,
    }
}
