namespace Torratra.Records
{
    /// <summary>
    /// File name extensions of the spectral record files, with their dot, as Path.GetExtension
    /// returns them.
    /// </summary>
    public static class RecordExtensions
    {
        public const string Rmn = ".rmn";
        public const string Spc = ".spc";
        public const string Txt = ".txt";
        public const string DotLib = ".lib";
    }
}
