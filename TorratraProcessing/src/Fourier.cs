/*
 * Convolves or deconvolves real sequences through FFTs. Convlv copies the input, wraps the
 * response into a zero-padded buffer of the same length, and transforms both with RealFt. It then
 * multiplies or divides the two spectra bin by bin and transforms the result back with RealFt.
 * RealFt views its real array as interleaved complex pairs, runs Fourier1 on them and separates
 * the even and odd parts; its inverse runs the same steps in reverse order. Every transform works
 * in place on the array it is given.
 */
using System;

namespace Torratra.Processing
{
    public static class Fourier
    {
        /// <summary>
        /// Radix-2 complex FFT in place on n values stored as interleaved real and imaginary pairs.
        /// The 1-based positions i and i+1 map to data[i-1] and data[i]. isign picks the sign of
        /// the exponent, and no 1/n scaling is applied.
        /// </summary>
        private static double[] Fourier1(double[] data, int n, int isign)
        {
            // A count below 2, or one that is not a power of two, returns the array unchanged. n &
            // (n-1) clears the lowest set bit, so only a power of two gives zero.
            if (n < 2 || (n & (n - 1)) != 0) return data;

            int nn = n << 1;

            int j = 1;

            int istep;

            // Bit-reversal reordering: j walks the bit-reversed counterpart of i, and each pair is
            // swapped once, at the moment j > i.
            for (int i = 1; i < nn; i += 2)
            {
                if (j > i)
                {
                    double temp = data[j - 1];
                    data[j - 1] = data[i - 1];
                    data[i - 1] = temp;
                    temp = data[j];
                    data[j] = data[i];
                    data[i] = temp;
                }

                istep = n;

                // Adds one to the reversed index by clearing the high bits that carry and then
                // setting the next bit. For n=4, j runs 1, 5, 3, 7, which are complex slots 0, 2,
                // 1, 3.
                while (istep >= 2 && j > istep)
                {
                    j -= istep;
                    istep >>= 1;
                }

                j += istep;
            }

            int mmax = 2;

            // Butterfly stages: mmax is twice the current sub-transform length in doubles, and it
            // doubles on each pass until it reaches nn.
            for (; nn > mmax; mmax = istep)
            {
                istep = mmax << 1;

                double theta = isign * (6.28318530717959 / mmax);

                double sin = Math.Sin(0.5 * theta);

                // kr equals cos(theta)-1 but is written as -2sin²(theta/2) to keep precision at
                // small angles. Together with ki, the recurrence below rotates (kcos, ksin) by
                // theta on each step without calling Math.Cos.
                double kr = -2.0 * sin * sin;

                double ki = Math.Sin(theta);

                double kcos = 1.0;

                double ksin = 0.0;

                for (int p = 1; p < mmax; p += 2)
                {
                    for (int i = p; i <= nn; i += istep)
                    {
                        j = i + mmax;

                        // Multiplies the twiddle factor by the upper element, then stores the
                        // difference at j and the sum at i.
                        double tcos = kcos * data[j - 1] - ksin * data[j];

                        double tsin = kcos * data[j] + ksin * data[j - 1];

                        data[j - 1] = data[i - 1] - tcos;

                        data[j] = data[i] - tsin;

                        data[i - 1] += tcos;

                        data[i] += tsin;
                    }

                    var a = kr * kcos - ksin * ki;

                    var b = kr * ksin + kcos * ki;

                    kcos = a + kcos;

                    ksin = b + ksin;
                }
            }

            return data;
        }

        /// <summary>
        /// n is half the array length, because each complex value takes two doubles.
        /// </summary>
        private static double[] Fourier1(double[] data, int isign)
        {
            return Fourier1(data, data.Length / 2, isign);
        }

        /// <summary>
        /// isign 1 is the forward transform: it leaves the half spectrum in place, with data[0]
        /// holding the real zero-frequency term and data[1] the real Nyquist term. Any other isign
        /// runs the inverse, which returns N/2 times the original values.
        /// </summary>
        private static double[] RealFt(double[] data, int isign)
        {
            int N = data.Length;

            double a = 3.141592653589793 / (N >> 1);

            double x;

            double c1;

            if (isign == 1)
            {
                c1 = -0.5;

                data = Fourier1(data, 1);
            }
            else
            {
                c1 = 0.5;

                a = -a;
            }

            double e1 = Math.Sin(0.5 * a);

            double tt = -2.0 * e1 * e1;

            double theta = Math.Sin(a);

            double w = 1.0 + tt;

            double wi = theta;

            // Recombines bins i and N/2-i from the complex transform. For N=8 only i=1 runs,
            // pairing data[2],data[3] with data[6],data[7].
            for (int i = 1; i < N >> 2; i++)
            {
                int i2;

                int k1 = 1 + (i2 = i + i);

                int k2;

                int k3 = 1 + (k2 = N - i2);

                x = 0.5 * (data[i2] + data[k2]);

                double h1 = 0.5 * (data[k1] - data[k3]);

                double h1R = -c1 * (data[k1] + data[k3]);

                double h2i = c1 * (data[i2] - data[k2]);

                data[i2] = x + w * h1R - wi * h2i;

                data[k1] = h1 + w * h2i + wi * h1R;

                data[k2] = x - w * h1R + wi * h2i;

                data[k3] = -h1 + w * h2i + wi * h1R;

                var a1 = w;

                var a2 = wi;

                // Rotates (w, wi) by angle a with the same cos-minus-one recurrence that Fourier1
                // uses.
                w = a1 * tt - a2 * theta + w;

                wi = a2 * tt + a1 * theta + wi;
            }

            if (isign == 1)
            {
                data[0] = (x = data[0]) + data[1];

                data[1] = x - data[1];
            }
            else
            {
                // The inverse path unpacks the zero and Nyquist terms before running the complex
                // inverse FFT.
                data[0] = 0.5 * ((x = data[0]) + data[1]);

                data[1] = 0.5 * (x - data[1]);

                data = Fourier1(data, -1);
            }

            return data;
        }

        /// <summary>
        /// isign 1 convolves and -1 deconvolves. Any other value, or a zero response bin during
        /// division, returns null.
        /// </summary>
        public static double[] Convlv(double[] data, double[] respns, int isign)
        {
            int length = data.Length;

            int resp_length = respns.Length;

            double factor;

            double[] input_vec = new double[length];

            double[] res_vec = new double[length];

            res_vec[0] = respns[0];

            int i;

            // respns[0] is lag zero, respns[1..] are positive lags, and the trailing entries are
            // negative lags placed at the end. For M=5 and length=16: res_vec[1]=respns[1],
            // res_vec[2]=respns[2], res_vec[14]=respns[3], res_vec[15]=respns[4].
            for (i = 1; i < (resp_length + 1) / 2; i++)
            {
                res_vec[i] = respns[i];

                res_vec[length - i] = respns[resp_length - i];
            }

            for (i = (resp_length + 1) / 2; i < length - (resp_length - 1) / 2; i++)
            {
                res_vec[i] = 0.0;
            }

            // Works on a copy, so the in-place RealFt leaves the caller's data unchanged.
            for (i = 0; i < length; i++)
            {
                input_vec[i] = data[i];
            }

            input_vec = RealFt(input_vec, 1);

            res_vec = RealFt(res_vec, 1);

            int half = length >> 1;

            switch (isign)
            {
                case 1:
                    // Complex product (a+ib)(c+id) for each bin. Dividing by half cancels the N/2
                    // factor of the inverse RealFt.
                    for (i = 2; i < length; i += 2)
                    {
                        factor = input_vec[i];

                        input_vec[i] = (input_vec[i] * res_vec[i] - input_vec[i + 1] * res_vec[i + 1]) / half;

                        input_vec[i + 1] = (input_vec[i + 1] * res_vec[i] + factor * res_vec[i + 1]) / half;
                    }

                    // Bins 0 and 1 hold the real zero and Nyquist values, so they are scaled on
                    // their own.
                    input_vec[0] = input_vec[0] * res_vec[0] / half;

                    input_vec[1] = input_vec[1] * res_vec[1] / half;

                    break;
                case -1:
                    for (i = 2; i < length; i += 2)
                    {
                        // Uses (a+ib)/(c+id) = (a+ib)(c-id)/(c²+d²), which cannot be formed when
                        // the magnitude is zero.
                        var quotient = Math.Pow(res_vec[i], 2.0) + Math.Pow(res_vec[i + 1], 2.0);

                        if (quotient == 0.0)
                        {
                            // Deconvolving at response zero.
                            // Corrupt respns argument.

                            return null;
                        }

                        factor = input_vec[i];

                        input_vec[i] = (input_vec[i] * res_vec[i] + input_vec[i + 1] * res_vec[i + 1]) / quotient / half;

                        input_vec[i + 1] = (input_vec[i + 1] * res_vec[i] - factor * res_vec[i + 1]) / quotient / half;
                    }

                    if (res_vec[0] == 0.0 || res_vec[1] == 0.0)
                    {
                        // Deconvolving at response zero.
                        // Corrupt respns argument.

                        return null;
                    }

                    input_vec[0] = input_vec[0] / res_vec[0] / half;

                    input_vec[1] = input_vec[1] / res_vec[1] / half;

                    break;
                default:
                    return null;
            }

            return RealFt(input_vec, -1);
        }
    }
}
