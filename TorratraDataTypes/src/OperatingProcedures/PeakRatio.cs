/*
 * Pairs two peak locations with a list of regions of expected ratios. Copy overwrites all three
 * from another PeakRatio.
 */
using Torratra.Common;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    [System.Serializable]
    public class PeakRatio
    {
        public PeakRatio(float peakOneLocation, float peakTwoLocation, List<Region> expectedRatios)
        {
            PeakOneLocation = peakOneLocation;
            PeakTwoLocation = peakTwoLocation;
            // The list is stored by reference, so later changes the caller makes to it show
            // through here.
            ExpectedRatios = expectedRatios;
        }

        public float PeakOneLocation { get; set; }

        public float PeakTwoLocation { get; set; }

        public List<Region> ExpectedRatios { get; set; }

        public void Copy(PeakRatio oldPeakRatio)
        {
            PeakOneLocation = oldPeakRatio.PeakOneLocation.CloneObject();
            PeakTwoLocation = oldPeakRatio.PeakTwoLocation.CloneObject();
            // A null ExpectedRatios reaches CloneObject unguarded, which is unlike
            // PostProcessing.Copy, where null lists are checked first.
            ExpectedRatios = oldPeakRatio.ExpectedRatios.CloneObject();
        }

    }

}
