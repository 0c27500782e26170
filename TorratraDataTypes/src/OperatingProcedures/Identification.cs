using System;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// Identification step of a procedure: the library versions searched and the match
    /// threshold.
    /// </summary>
    [Serializable]
    public class Identification
    {
        public Identification()
        {
            Libraries = new List<GuidVersion>();
        }

        public List<GuidVersion> Libraries { get; set; }

        public double Threshold { get; set; }
    }
}
