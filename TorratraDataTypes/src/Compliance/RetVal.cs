namespace Torratra.DataTypes
{
    /// <summary>
    /// Result of a check with the message to show when it failed.
    /// </summary>
    public class RetVal
    {
        public RetVal(bool successful)
        {
            Successful = successful;
            Message = string.Empty;
        }

        public bool Successful { get; set; }

        public string Message { get; set; }
    }
}
