namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// A tip type offered for selection in an operating procedure.
    /// </summary>
    public class SmartTipInfo
    {
        public SmartTipInfo(AttachmentTipTypes tipType)
        {
            TipType = tipType;
        }

        public AttachmentTipTypes TipType { get; }

        /// <summary>
        /// The code stored in AcquisitionMethod.SmartTip.
        /// </summary>
        public int TipCode
        {
            get { return (int)TipType; }
        }

        public override string ToString()
        {
            return AttachmentTipTypesHelper.AsString(TipType);
        }
    }
}
