/*
 * Holds the post-processing options: smoothing and baseline flags, plus an optional custom
 * reference and a named custom subtraction. With no constructor, the bools start false and the
 * lists and name start null.
 */
using Torratra.Common;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    public class PostProcessing
    {
        public bool Smooth { get; set; }

        public bool Baseline { get; set; }

        public List<float> CustomReference { get; set; }

        public string CustomSubtractionName { get; set; }

        public List<float> CustomSubtraction { get; set; }

        /// <summary>
        /// The lists are copied even when null (CloneObject cannot take null, so null is
        /// assigned directly).
        /// </summary>
        public void Copy(PostProcessing oldPostProcessing)
        {
            Smooth = oldPostProcessing.Smooth.CloneObject();
            Baseline = oldPostProcessing.Baseline.CloneObject();
            CustomReference = oldPostProcessing.CustomReference == null ? null : oldPostProcessing.CustomReference.CloneObject();
            // Strings are immutable, so sharing the reference has the same effect as cloning it.
            CustomSubtractionName = oldPostProcessing.CustomSubtractionName;
            // A null source list makes the target's list null, so an existing list on the target
            // is discarded. This differs from Pearson.Copy, which leaves it in place.
            CustomSubtraction = oldPostProcessing.CustomSubtraction == null ? null : oldPostProcessing.CustomSubtraction.CloneObject();
        }

    }
}
