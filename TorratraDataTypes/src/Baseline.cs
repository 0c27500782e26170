/*
 * Two-state Off/On setting; Off is 0, so an unset value reads Off.
 */
namespace Torratra.DataTypes
{
    public enum Baseline
    {
        Off,
        On
    }
}
