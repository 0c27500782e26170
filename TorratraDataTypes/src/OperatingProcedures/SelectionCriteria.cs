using System;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// How a procedure takes the sample name and lot id from a scanned barcode.
    /// </summary>
    [Serializable]
    public class SelectionCriteria
    {
        public Barcode SelectionBarcode { get; set; }
    }

    /// <summary>
    /// An example barcode with the rules that cut the sample name and the lot id from it.
    /// </summary>
    [Serializable]
    public class Barcode
    {
        public Barcode()
        {
            SampleName = new BarcodeMatch();
            LotId = new BarcodeMatch();
        }

        public string BarCode { get; set; }

        public BarcodeMatch SampleName { get; set; }

        public BarcodeMatch LotId { get; set; }
    }

    /// <summary>
    /// One value taken from a barcode: the whole code, a substring, or a delimited field.
    /// MatchString is the value the rule gives for the example barcode.
    /// </summary>
    [Serializable]
    public class BarcodeMatch
    {
        public bool UseFullBarcode { get; set; }

        public SubStringMatch SubStringMatch { get; set; }

        public DelimiterMatch DelimiterMatch { get; set; }

        public string MatchString { get; set; }
    }

    [Serializable]
    public class SubStringMatch
    {
        public int StartIndex { get; set; }

        public int Length { get; set; }
    }

    [Serializable]
    public class DelimiterMatch
    {
        public string Delimiter { get; set; }

        /// <summary>
        /// Which delimited field is taken.
        /// </summary>
        public int Index { get; set; }
    }
}
