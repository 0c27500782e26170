/*
 * Names a set of peak ratios. Two constructors default the name to "Ratio". ToString returns the
 * name, so list displays show it.
 */
using Torratra.Common;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    [System.Serializable]
    public class RatioMethod
    {
        public RatioMethod()
        {
            Name = "Ratio";
            // The default constructor starts with an empty list, so PeakRatios is non-null unless
            // a caller sets it otherwise.
            PeakRatios = new List<PeakRatio>();
        }

        public RatioMethod(List<PeakRatio> peakRatios)
        {
            Name = "Ratio";
            // The given list is stored by reference, and null is accepted unchanged.
            PeakRatios = peakRatios;

        }

        public RatioMethod(string name, List<PeakRatio> peakRatios)
        {
            Name = name;
            PeakRatios = peakRatios;
        }

        public string Name { get; set; }

        public List<PeakRatio> PeakRatios { get; set; }


        public override string ToString()
        {
            return Name;
        }
    }

}
