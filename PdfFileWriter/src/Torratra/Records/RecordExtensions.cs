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
        public const string Json = ".json";
        public const string Lrm = ".lrm";

        /// <summary>
        /// The protected record files: sample, library, training set and operating procedure.
        /// </summary>
        public const string Srmp = ".srmp";
        public const string Lrmp = ".lrmp";
        public const string Trmp = ".trmp";
        public const string Ormp = ".ormp";
    }
}
