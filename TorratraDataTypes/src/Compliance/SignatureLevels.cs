namespace Torratra.DataTypes
{
    /// <summary>
    /// Signature levels as the level numbers stored with a signature and passed to the signing
    /// calls.
    /// </summary>
    public static class ESignatureLevel
    {
        public const int None = 0;
        public const int Level1 = 1;
        public const int Level2 = 2;
    }

    /// <summary>
    /// The signing done together with a save.
    /// </summary>
    public enum ESignedOptions
    {
        None = 0
    }
}
