// ReSharper disable UnusedMember.Global
namespace Torratra.DataTypes
{
    /// <summary>
    /// Members are numbered from 0 in order, so None is the default value.
    /// </summary>
    public enum ProcessingType
    {
        None,
        SavitzkyGolay,
        LinearBaseline,
        QubicBaseline,
        HermitBaseline,
        MaxNormalize,
        AreaNormalize
    }
}
