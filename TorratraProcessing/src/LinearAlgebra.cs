/*
 * Solves square linear systems by LU decomposition with partial pivoting. LuDecomposition
 * overwrites the matrix with its factors and returns the record of row swaps. SolveVector needs
 * that same record and the overwritten matrix to solve for one right-hand side.
 */
using Accord.Math;

namespace Torratra.Processing
{
    public class LinearAlgebra
    {
        /// <summary>
        /// For each column, takes as pivot the row with the largest entry relative to that row's
        /// own largest value, swaps it up, and eliminates below it. Unit-lower L ends up below the
        /// diagonal and U on and above it. A row that is all zeros returns null.
        /// </summary>
        public static int[] LuDecomposition(double[,] a)
        {
            var rows = a.Rows();

            // matrix is the same array as a, so the caller's matrix holds the factors afterwards.
            double[,] matrix = a;

            int[] index = new int[rows];

            uint i;

            uint indexOfMaxSing = 0;

            double aMax = 1.0;

            uint j;

            uint k;

            double sum;

            double dum;

            // vv[i] is 1 over the largest absolute value in row i. For example, the row [2, -8]
            // gives 0.125.
            double[] vv = new double[rows];

            for (i = 0u; i < rows; ++i)
            {
                double max = 0.0;

                for (j = 0u; j < rows; ++j)
                {
                    double temp = System.Math.Abs(matrix[i, j]);

                    if (temp > max) max = temp;
                }

                if (max == 0.0) return null;

                vv[i] = 1.0 / max;
            }

            for (j = 0u; j < rows; ++j)
            {
                double max = 0.0;

                indexOfMaxSing = j;

                for (i = j; i < rows; ++i)
                {
                    sum = vv[i] * System.Math.Abs(matrix[i, j]);

                    if (sum > max)
                    {
                        max = sum;

                        indexOfMaxSing = i;
                    }
                }

                if (j != indexOfMaxSing)
                {
                    for (k = 0u; k < rows; ++k)
                    {
                        sum = matrix[indexOfMaxSing, k];

                        matrix[indexOfMaxSing, k] = matrix[j, k];

                        matrix[j, k] = sum;
                    }

                    aMax = -aMax;

                    vv[indexOfMaxSing] = vv[j];
                }

                // index[j] records which row was swapped into row j, and SolveVector replays these
                // swaps in order.
                index[j] = (int)indexOfMaxSing;

                // A zero pivot is replaced by a tiny value so the division can still proceed.
                if (matrix[j, j] == 0.0) matrix[j, j] = 1e-40;

                for (i = j + 1u; i < rows; ++i)
                {
                    dum = matrix[i, j] /= matrix[j, j];

                    for (k = j + 1u; k < rows; ++k) matrix[i, k] -= dum * matrix[j, k];
                }
            }

            return index;
        }

        /// <summary>
        /// Copies b into x, applies the recorded swaps during forward substitution with L, then
        /// back-substitutes with U. x is overwritten and returned; null comes back if b or x
        /// differs in length from the matrix.
        /// </summary>
        public static double[] SolveVector(double[] b, double[] x, int[] indx, double[,] lu)
        {
            var n = lu.Rows();

            if (b.Length != n || x.Length != n) return null;

            for (int i = 0; i < n; i++)
            {
                x[i] = b[i];
            }

            // ii holds one plus the index of the first nonzero entry, with 0 meaning none seen
            // yet, so leading zeros skip the inner sums. For b=[0,0,3], ii becomes 3 at i=2.
            int ii = 0;

            for (int i = 0; i < n; i++)
            {
                int ip = indx[i];

                double sum = x[ip];

                x[ip] = x[i];

                if (ii != 0)
                {
                    for (int j = ii - 1; j < i; j++)
                    {
                        sum -= lu[i, j] * x[j];
                    }
                }
                else if (sum != 0.0)
                {
                    ii = i + 1;
                }

                x[i] = sum;
            }

            for (int i = n - 1; i >= 0; i--)
            {
                double sum = x[i];

                for (int j = i + 1; j < n; j++)
                {
                    sum -= lu[i, j] * x[j];
                }

                x[i] = sum / lu[i, i];
            }

            return x;
        }
    }
}
