/*
 * Three modes valued 0 to 2 in order; an unset value reads Single.
 */
namespace Torratra.DataTypes
{
    public enum OperationType
    {
        Single,
        Multi,
        Continuous,
    }
}
