namespace Torratra.Helpers
{
    /// <summary>
    /// Path geometries of the state icons, in the path markup syntax of Geometry.Parse (20 x 20).
    /// </summary>
    public static class Paths
    {
        /// <summary>A gear with eight teeth and a hole.</summary>
        public const string SettingsGear =
            "M 9,0 L 11,0 L 11.7,2.7 L 14.8,1.6 L 16.2,3 L 14.9,5.5 L 17.3,8.3 L 20,9 L 20,11 L 17.3,11.7 L 18.4,14.8 L 17,16.2 L 14.5,14.9 "
            + "L 11.7,17.3 L 11,20 L 9,20 L 8.3,17.3 L 5.2,18.4 L 3.8,17 L 5.1,14.5 L 2.7,11.7 L 0,11 L 0,9 L 2.7,8.3 L 1.6,5.2 L 3,3.8 "
            + "L 5.5,5.1 L 8.3,2.7 Z M 13,10 A 3,3 0 1 0 7,10 A 3,3 0 1 0 13,10 Z";

        /// <summary>A check mark.</summary>
        public const string Check = "M 1,10 L 3.5,7.5 L 8,12 L 16.5,3.5 L 19,6 L 8,17 Z";

        /// <summary>A diamond with an exclamation mark cut out.</summary>
        public const string WarningDiamond = "M 10,0 L 20,10 L 10,20 L 0,10 Z M 9,4 L 11,4 L 11,12 L 9,12 Z M 9,14 L 11,14 L 11,16 L 9,16 Z";

        /// <summary>A cross.</summary>
        public const string Close =
            "M 2,4 L 4,2 L 10,8 L 16,2 L 18,4 L 12,10 L 18,16 L 16,18 L 10,12 L 4,18 L 2,16 L 8,10 Z";
    }
}
