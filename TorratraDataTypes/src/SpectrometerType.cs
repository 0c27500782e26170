namespace Torratra.DataTypes
{
    /// <summary>
    /// Instrument models a firmware package or a software view is made for.
    /// </summary>
    public enum SpectrometerType
    {
        Raman,
        MxOrf60,
        MxVis60,
        MxIm60,
        QtAscend,
        QtVista,
        IxvedexQt,
        IxvedexRx,
        SoliqtV
    }
}
