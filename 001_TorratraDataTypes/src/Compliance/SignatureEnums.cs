namespace Torratra.DataTypes
{
    /// <summary>
    /// Signature level; the value is the level number stored with a signature.
    /// </summary>
    public enum ESignatureLevel
    {
        None = 0,
        Level1 = 1,
        Level2 = 2
    }

    /// <summary>
    /// The signing done together with a save.
    /// </summary>
    public enum ESignedOptions
    {
        None = 0
    }
}
