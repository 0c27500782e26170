using System;
using System.Linq;
using Accord.Math;


namespace Torratra.Processing
{
    /// <summary>
    /// The Smoothing static class samples spectral data to average neighboring intensities.
    /// </summary>
    public static class Smoothing
    {
        /// <summary>
        /// Applies the Savitzky-Golay algorithm to the specified data set.
        /// Ref.: Numerical Recipes in C, 2rd ed., pp. 650-55
        /// </summary>
        /// <param name="data">Data to be smoothed, returned filtered.</param>
        /// <param name="leftSidePoints">
        /// Number of points to the left of smoothing point.
        /// leftPts=(n-1)/2, for n simple points.
        /// </param>
        /// <param name="rightSidePoints">Number of points to the right of smoothing point.</param>
        /// <param name="derivativeOrder">Order of derivative desired (e.g., 0 for smoothing).</param>
        /// <param name="polynomialOrder">Order of the smoothing polynomial, also equoal to the number
        /// of conditions imposed. Enter zero for filtering
        /// constraints must be nLeft+nright.</param>
        /// <param name="numDataPoints">The total number of data points to calculate.  A value
        /// of 0 will use all data points.</param>
        /// <returns>An array of smoothed data points.</returns>
        public static double[] SavitzkyGolay
            (double[] data, int leftSidePoints, int rightSidePoints, int derivativeOrder, int polynomialOrder, 
            int numDataPoints)
        {
            if (numDataPoints <= 0) numDataPoints = data.Count();
            var coefficients = GetSavitzkyGolayCoefficients
                (leftSidePoints,rightSidePoints,derivativeOrder,polynomialOrder, leftSidePoints + rightSidePoints + 1);
            // The padded FFT buffer is a power of two, from 2^11 = 2048 upwards. It must hold the
            // data plus the filter width so the wrap-around from circular convolution does not
            // reach the kept points.
            int n = 11, nn = (int)Math.Pow(2, n);
            while ((data.Count() + leftSidePoints + rightSidePoints + 1) > nn)
            {
                //make sure the FFT is big enough
                n = n + 1;
                nn = (int)Math.Pow(2, n);
            }// end- while
            var pad = new double[nn];
            // Only the first numDataPoints values are copied in; the rest of the buffer stays zero
            // and acts as padding.
            for (int i = 0; i < numDataPoints; i++)
            {
                pad[i] = data[i];
            }// end- for i
            pad = Fourier.Convlv(pad, coefficients, 1);
            var retVal = new double[numDataPoints];
            for (int i = 0; i < numDataPoints; i++)
            {
                retVal[i] = pad[i];
            }// end-for i

            //correct for negative values
            var diff = Math.Abs(Math.Min(0, Accord.Math.Matrix.Min(retVal)));
            for (int i = 0; i < retVal.Count(); i++)
            {
                retVal[i] += diff;
            }// end- for i

            return retVal;
        }

        /// <summary>
        /// Each Savitzky-Golay smoothing filter is specified by the number of points used to
        /// left (nl) and right (nr) of a data point.
        /// Ref.: Numerical Recipes in C, 2rd ed., pp. 650-55
        /// </summary>
        /// <param name="leftSidePoints">
        /// Number of points to the left of smoothing point.
        /// leftPts=(n-1)/2, for n simple points.
        /// </param>
        /// <param name="rightSidePoints">Number of points to the right of smoothing point.</param>
        /// <param name="derivativeOrder">Order of derivative desired (e.g., 0 for smoothing).</param>
        /// <param name="polynomialOrder">Order of the smoothing polynomial, also equoal to the number
        /// of conditions imposed. Enter zero for filtering
        /// constraints must be nLeft+nright.</param>
        /// <param name="numDataPoints">The number of filter coefficients (nl + nr + 1).</param>
        /// <returns></returns>
        public static double[] GetSavitzkyGolayCoefficients
            (int leftSidePoints, int rightSidePoints, int derivativeOrder, int polynomialOrder, int numDataPoints)
        {
            var retVal = new double[numDataPoints];
            var n = numDataPoints;// nr + nl + 1
            var nr = rightSidePoints;
            var nl = leftSidePoints;
            var m = derivativeOrder;
            var np = polynomialOrder + 1; // linear polynomial, for example


            double[,] a = new double[np, np];
            double[] b = new double[np], coefficients = new double[n];
            // Builds the normal-equation matrix of the least-squares fit. Each entry a[i,j] is the
            // sum over the window of k^(i+j), where k runs from -nl to nr. The sum starts at 1
            // only for power 0, which counts the centre point k=0.
            for (int ipj = 0; ipj <= 2 * np - 2; ipj++)
            {
                double sum = (ipj == 0 ? 1 : 0);
                for (int k = 1; k <= nr; k++)
                    sum += Math.Pow(k, ipj);
                for (int k = 1; k <= nl; k++)
                    sum += Math.Pow(-k, ipj);

                var mmax = SpectralMath.GetMinimum(ipj, 2 * np - 2 - ipj);
                for (int mm = -mmax; mm <= mmax; mm += 2)
                    a[(ipj + mm) / 2, (ipj - mm) / 2] = sum;
            }// end- for ipj
            var indx = LinearAlgebra.LuDecomposition(a);
            for (int j = 0; j < np; j++)
                b[j] = 0.0;
            // Solving with the unit vector e_m gives row m of the inverse matrix. Its polynomial
            // evaluated at each offset k is the coefficient for that point.
            b[m] = 1.0;
            b = LinearAlgebra.SolveVector(b, b, indx, a);
            // If the solve returns null, the zero-filled coefficient array is returned instead.
            if (b != null)
            {
                for (int i = 0; i < n; i++) retVal[i] = 0;
                for (int k = -nl; k <= nr; k++)
                {
                    double sum = b[0];
                    var fac = 1.0;
                    for (int mm = 1; mm < np; mm++)
                        sum += b[mm] * (fac *= k);
                    // Stores the coefficients in wrap-around order for the FFT convolution. Offset
                    // 0 goes to index 0, positive k goes to n-k, and negative k goes to the low
                    // indices. Example: with n=5 and k=1 the index is 4; with k=-2 it is 2.
                    var kk = (n - k) % n;
                    retVal[kk] = sum;
                }// end-for k
                coefficients = retVal;
            }
            
            return coefficients;
        }
        


    }// end- class Smoothing
}// end- namespace
