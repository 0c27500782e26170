namespace Torratra.DataTypes
{
    /// <summary>
    /// Processing already applied to a spectrum's intensities.
    /// </summary>
    [System.Flags]
    public enum ProcessingFlags
    {
        None = 0,
        Baseline = 1
    }
}
