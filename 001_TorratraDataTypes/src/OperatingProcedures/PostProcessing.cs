using Torratra.Common;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// There is no constructor, so CustomReference is null until assigned.
    /// </summary>
    public class PostProcessing
    {
        public bool Smooth { get; set; }

        public bool Baseline { get; set; }

        public List<float> CustomReference { get; set; }

        /// <summary>
        /// Unlike the other optional members, CustomReference is copied even when null.
        /// </summary>
        public void Copy(PostProcessing oldPostProcessing)
        {
            Smooth = oldPostProcessing.Smooth.CloneObject();
            Baseline = oldPostProcessing.Baseline.CloneObject();
            CustomReference = oldPostProcessing.CustomReference.CloneObject();
        }

    }
}
