namespace Torratra.DataTypes
{
    /// <summary>
    /// Off is 0 and is the value of an unset field. The name is the raster argument sent to the
    /// instrument; Bot and Top are the two raster settings offered in acquisition.
    /// </summary>
    public enum RasterPower
    {
        Off,
        On,
        Bot,
        Top
    }
}
