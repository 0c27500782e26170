/*
 * Wraps exactly one model, either a Pearson or a RatioMethod, and sets the other to null.
 * CurrentModelName is read from the given model at construction time and is not refreshed
 * afterwards. Passing a null model throws when its Name is read.
 */
using Torratra.Common;

namespace Torratra.DataTypes.OperatingProcedures
{
    [System.Serializable]
    public class Models
    {
        public Models(Pearson pearson)
        {
        
            this.Pearson = pearson;
            // Renaming the Pearson later does not change CurrentModelName, which ToString returns.
            CurrentModelName = Pearson.Name;
            this.RatioMethod = null;
        }

        public Models(RatioMethod ratioMethod)
        {

            this.RatioMethod = ratioMethod;
            CurrentModelName = RatioMethod.Name;
            this.Pearson = null;
        }

        public string CurrentModelName { get; set; }
        public Pearson Pearson { get; set; }

        public RatioMethod RatioMethod { get; set; }

        public override string ToString()
        {
            return CurrentModelName;
        }

    }
}
