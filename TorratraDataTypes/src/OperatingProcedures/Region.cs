/*
 * Marks a span from Start to End as floats. The double overload narrows both ends, and no order
 * between Start and End is enforced.
 */
using Torratra.Common;

namespace Torratra.DataTypes.OperatingProcedures
{
    [System.Serializable]
    public class Region 
    {
        public Region(float start, float end)
        {
            Start = start;
            End = end;
        }

        public Region(double start, double end)
        {
            // The cast can lose precision. For example, 1234.56789 becomes about 1234.5679 as a
            // float.
            Start = (float)start;
            End = (float)end;
        }

        public float Start { get; set; }
        public float End { get; set; }

    }
}
