using Torratra.Common;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Serialization.Json;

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
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int Version { get; set; }

        public AcquisitionMethod AcquisitionMethod { get; set; }

        public MetaData MetaData { get; set; }

        public PostProcessing PostProcessing { get; set; }

        public List<Models> Models { get; set; }


        /// <summary>
        /// Copies all fields of input OperatingProcedure into current instance.
        /// </summary>
        /// <param name="oldOperatingProcedure">OperatingProcedure to be copied</param>
        public void Copy(OperatingProcedure oldOperatingProcedure)
        {
            Guid = oldOperatingProcedure.Guid.CloneObject();
            Name = oldOperatingProcedure.Name.CloneObject();
            Version = oldOperatingProcedure.Version.CloneObject();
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
