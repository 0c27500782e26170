using Torratra.Common;
using System;
using System.Collections.Generic;
using Torratra.DataTypes.Signatures;

namespace Torratra.DataTypes.OperatingProcedures
{
    public class OperatingProcedure
    {
        /// <summary>
        /// PostProcessing and Models start null and are optional; AcquisitionMethod and MetaData
        /// are always created.
        /// </summary>
        public OperatingProcedure()
        {
            Guid = Guid.NewGuid();
            Name = string.Empty;
            Version = 1;
            AcquisitionMethod = new AcquisitionMethod();
            MetaData = new MetaData();
            PostProcessing = null;
            Models = null;
            Enabled = true;
            Description = string.Empty;
            long now = new GlobalDateTime(true).UnixTime;
            ComplianceMetaData = new ComplianceMetaData { Created = now, LastModified = now };
            LevelOneSignatures = new List<BaseSignature>();
            LevelTwoSignatures = new List<BaseSignature>();
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int Version { get; set; }

        public AcquisitionMethod AcquisitionMethod { get; set; }

        public MetaData MetaData { get; set; }

        public PostProcessing PostProcessing { get; set; }

        public List<Models> Models { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The library versions the procedure identifies against; null when it does not
        /// identify.
        /// </summary>
        public Identification Identification { get; set; }

        /// <summary>
        /// The training set the procedure verifies against; null when it does not verify.
        /// </summary>
        public Verification Verification { get; set; }

        /// <summary>
        /// Barcode rules for sample name and lot id; null when none are set.
        /// </summary>
        public SelectionCriteria SelectionCriteria { get; set; }

        public ComplianceMetaData ComplianceMetaData { get; set; }

        public List<BaseSignature> LevelOneSignatures { get; set; }

        public List<BaseSignature> LevelTwoSignatures { get; set; }


        /// <summary>
        /// Copies all fields of input OperatingProcedure into current instance.
        /// </summary>
        /// <param name="oldOperatingProcedure">OperatingProcedure to be copied</param>
        public void Copy(OperatingProcedure oldOperatingProcedure)
        {
            Guid = oldOperatingProcedure.Guid.CloneObject();
            Name = oldOperatingProcedure.Name.CloneObject();
            Version = oldOperatingProcedure.Version.CloneObject();
            Enabled = oldOperatingProcedure.Enabled;
            Description = oldOperatingProcedure.Description;
            // These steps are optional: a null source means the step is absent, so null is
            // copied (CloneObject cannot take null).
            Identification = oldOperatingProcedure.Identification == null ? null : oldOperatingProcedure.Identification.CloneObject();
            Verification = oldOperatingProcedure.Verification == null ? null : oldOperatingProcedure.Verification.CloneObject();
            SelectionCriteria = oldOperatingProcedure.SelectionCriteria == null ? null : oldOperatingProcedure.SelectionCriteria.CloneObject();
            ComplianceMetaData = oldOperatingProcedure.ComplianceMetaData == null ? null : oldOperatingProcedure.ComplianceMetaData.CloneObject();
            LevelOneSignatures = oldOperatingProcedure.LevelOneSignatures == null ? null : oldOperatingProcedure.LevelOneSignatures.CloneObject();
            LevelTwoSignatures = oldOperatingProcedure.LevelTwoSignatures == null ? null : oldOperatingProcedure.LevelTwoSignatures.CloneObject();
            // Copies into the existing child objects, so these must be non-null here.
            AcquisitionMethod.Copy(oldOperatingProcedure.AcquisitionMethod);
            MetaData.Copy(oldOperatingProcedure.MetaData);

            // A null source leaves the current PostProcessing unchanged instead of clearing it.
            if(oldOperatingProcedure.PostProcessing != null)
            {
                if (PostProcessing == null)
                {
                    PostProcessing = new PostProcessing();
                }
                PostProcessing.Copy(oldOperatingProcedure.PostProcessing);
            }

            // As above, a null source list keeps the current Models.
            if (oldOperatingProcedure.Models != null)
            {
                Models = oldOperatingProcedure.Models.CloneObject();
            }
        }

    }
}
