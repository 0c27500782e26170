using Torratra.DataTypes.OperatingProcedures;

namespace Torratra.DataTypes
{
    /// <summary>
    /// The attachment tip fitted to the instrument when a sample was taken.
    /// </summary>
    public class SmartTip
    {
        public string SerialNumber { get; set; }

        public string Title { get; set; }

        public AttachmentTipTypes Type { get; set; }
    }
}
