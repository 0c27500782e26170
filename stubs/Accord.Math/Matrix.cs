// Stands in for the Matrix class of the Accord.Math library (Accord.NET): only the two members
// that Torratra.Processing calls (LinearAlgebra, Smoothing).
namespace Accord.Math
{
    /// <summary>
    /// Matrix and vector helpers.
    /// </summary>
    public static class Matrix
    {
        /// <summary>
        /// Returns the number of rows of a matrix.
        /// </summary>
        public static int Rows<T>(this T[,] matrix)
        {
            return matrix.GetLength(0);
        }

        /// <summary>
        /// Returns the smallest value of a vector.
        /// </summary>
        public static double Min(double[] values)
        {
            var min = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                {
                    min = values[i];
                }
            }
            return min;
        }
    }
}
