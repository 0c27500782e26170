namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// Attachment tips an instrument can carry; the value is the tip code an operating procedure
    /// stores (0: any tip). Codes above 1000 are the solid tips, which need a Class 3 instrument.
    /// </summary>
    public enum AttachmentTipTypes
    {
        None = 0,
        TipOne = 1,
        TipTwo = 2,
        SolidTipOne = 1001,
        SolidTipTwo = 1002
    }

    public static class AttachmentTipTypesHelper
    {
        /// <summary>
        /// Display name of a tip type.
        /// </summary>
        public static string AsString(AttachmentTipTypes tipType)
        {
            switch (tipType)
            {
                case AttachmentTipTypes.TipOne:
                    return "Tip 1";
                case AttachmentTipTypes.TipTwo:
                    return "Tip 2";
                case AttachmentTipTypes.SolidTipOne:
                    return "Solid Tip 1";
                case AttachmentTipTypes.SolidTipTwo:
                    return "Solid Tip 2";
                case AttachmentTipTypes.None:
                    return "None";
                default:
                    return ((int)tipType).ToString();
            }
        }
    }
}
