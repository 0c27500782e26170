using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Torratra.DataTypes;
using System.Diagnostics;

namespace Torratra.Processing
{
    /// <summary>
    /// A class that applies mixture analysis to an input spectrum
    /// using a library of reference spectra.
    /// </summary>
    public class MixtureAnalysis
    {
        /// <summary>
        /// The incorporation of the dll MixtureAnalysisDll
        /// provides the pedagogical interest of a C programmer job. 
        /// </summary>
        /// <param name="trans">Contains either the character N or n if A is not transposed and Y or y if A is transposed.</param>
        /// <param name="m">The number of rows of A.</param>
        /// <param name="n">The number of columns of A.</param>
        /// <param name="alpha">The alpha value.</param>
        /// <param name="mat">The A array.</param>
        /// <param name="lda">The lda value.</param>
        /// <param name="xVec">The X vector.</param>
        /// <param name="incx">The incx value.</param>
        /// <param name="beta">The beta value.</param>
        /// <param name="yVec">The Y vector.</param>
        /// <param name="incy">The incy value.</param>
        /// <returns>Computes B=R*Q^T.</returns>
        [DllImport(@"C:\Users\devuser\Documents\Visual Studio 2015\Projects\MixtureAnalysisDll\Debug\MixtureAnalysisDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int dgemv_(
            char[] trans,
            int[] m,
            int[] n,
            float[] alpha,
            float[] mat,
            int[] lda,
            float[] xVec,
            int[] incx,
            float[] beta,
            float[] yVec,
            int[] incy);

        /// <summary>
        /// Calculates the Pearson product-moment correlation coefficient.
        /// </summary>
        /// <param name="nElts">The maximal number of elements in a vector.</param>
        /// <param name="xVec">Input vector.</param>
        /// <param name="yVec">Input vector.</param>
        /// <returns></returns>
        [DllImport(@"C:\Users\devuser\Documents\Visual Studio 2015\Projects\MixtureAnalysisDll\Debug\MixtureAnalysisDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float PearsonCorrelation(
            int nElts,
            float[] xVec,
            float[] yVec);

        /// <summary>
        /// The LH and CH algorithm. Solves the nonnegative least square problem.
        /// </summary>
        /// <param name="a">The array of dimension (mda,n): the matrix A of the least squares problem A*X = B.
        /// On input, a contains the m by n matrix a. On output, a contains the product Q*A, where Q is an m by 
        /// m orthogonal matrix generated implicitly by this subroutine.</param>
        /// <param name="mda">The first dimension that was used in the calling program for a.</param>
        /// <param name="m">The number of rows of a (and the number of elements in b). m must be positive.</param>
        /// <param name="n">The number of columns of a. n must be positive.</param>
        /// <param name="b">The array of dimension m: on input, it contains the m-vector of the least squares problem A*X = B.
        /// On output, w contains Q*B.</param>
        /// <param name="x">An array of dimension n: on output, it contains the solution vector.</param>
        /// <param name="rnorm">An array of dimension 1: on output, it contains the Euclidean norm of the residual vector B-A*X.</param>
        /// <param name="w">An array of dimension n: temporary storage. On output, w contains the dual solution vector.
        /// w will satisfy w[i]=0 for all i in set P and w[i]<=0 for all i in set Z.</param>
        /// <param name="zz">An array of dimension m: temporary storage.</param>
        /// <param name="index">An integer array of dimension n: temporary storage.</param>
        /// <param name="mode">An array of dimension 1: indicates success or failure on output.
        /// mode = 1: algorithm completed successfully
        /// mode = 2: error return: the iteration count exceeded 3*n
        /// mode = 3: inconsistent input: on entry, mda is less than m or m is less than 1 or n is less than 1.</param>
        /// <returns></returns>
        [DllImport(@"C:\Users\devuser\Documents\Visual Studio 2015\Projects\MixtureAnalysisDll\Debug\MixtureAnalysisDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int nnls_(
            float[] a,
            int[] mda, int[] m,
            int[] n,
            float[] b,
            float[] x,
            float[] rnorm,
            float[] w,
            float[] zz,
            int[] index,
            int[] mode);

        /// <summary>
        /// NNOMP is a nonnegative variant of the OMP algorithm, that, at every step, 
        /// allows only one term to change sign among the chosen ones.
        /// </summary>
        /// <param name="A">Input matrix in Fortran mode. In C mode; transpose of A.</param>
        /// <param name="y">Input vector.</param>
        /// <param name="m">Number of rows of A.</param>
        /// <param name="n">Number of columns of A.</param>
        /// <param name="corr_max">Parameter used by the LH and CH algorithm.</param>
        /// <param name="x">On input, x[i] is the correlation coeff. between a[i] and y.
        /// On output, the coefficients x[i] are in non-increasing order, and
        /// and the terms unselected have negative coefficients. It is therefore 
        /// realistic to consider that we just use the coefficient which are greater than equal to 0,
        /// and they are already sorted.</param>
        /// <param name="alternatives">In this array, we allow a position i to be added in a reconstruction
        /// even if the correlation coefficient x[i] is less than zero. The highest values are the positive weight.
        /// The negative weight are evaluated by multiplying them with -1.</param>
        /// <returns>0 if no error and 1 if not.</returns>
        [DllImport(@"C:\Users\devuser\Documents\Visual Studio 2015\Projects\MixtureAnalysisDll\Debug\MixtureAnalysisDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int nnomp(
            float[] A,
            float[] y,
            int m, int n,
            float corr_max,
            float[] x,
            int[] alternatives);

        #region EditableMember
        /// <summary>
        /// Library spectra stored back to back: entry n occupies [n*_spectrumSize,
        /// (n+1)*_spectrumSize). The native routines read it as a column-major matrix with one
        /// column per entry.
        /// </summary>
        private float[] _dict;

        private float[] _target;

        private float[] _shifts;

        private string[] _libNames;

        private int _libSize;

        private int _spectrumSize;

        /// <summary>
        /// Pearson correlation a fit must exceed for the mixture to count as fully explained.
        /// </summary>
        private float _threshold;

        /// <summary>
        /// Native routines take scalars by reference, so each one sits in a one-element array.
        /// </summary>
        private int[] _m;

        private int[] _n;

        private int[] _mda;

        private float[] _rnorm;

        private float[] _w;

        private float[] _zz;

        private int[] _index;

        private int[] _mode;

        private char[] _noTransp;

        private char[] _yesTransp;

        private float[] _alpha;

        private int[] _lda;

        private int[] _incx;

        private float[] _beta;

        private int[] _incy;
        #endregion

        /// <summary>
        /// Every spectrum must hold at least as many intensities as items[0] does. Only one target
        /// spectrum is stored, so later code sees a single mixture.
        /// </summary>
        public MixtureAnalysis(SpectrumItem original, List<SpectrumItem> items, float threshold)
        {
            _threshold = threshold;

            _libSize = items.Count;

            _spectrumSize = items[0].Intensities.Count;

            int firstwavenumber = items[0].FirstWavenumber;

            _target = new float[_spectrumSize];

            _shifts = new float[_spectrumSize];

            for (int i = 0; i < _spectrumSize; i++)
            {
                _target[i] = original.Intensities[i];

                // Negative intensities are clamped to zero in both the target and the library,
                // because the fit uses nonnegative weights on nonnegative spectra.
                if (_target[i] < 0)
                {
                    _target[i] = 0;
                }

                // _shifts holds the wavenumber of each sample, taken from the first library item's
                // start.
                _shifts[i] = firstwavenumber + i;
            }

            _libNames = new string[_libSize];

            for (int i = 0; i < items.Count; i++)
            {
                _libNames[i] = items[i].Name;
            }

            _dict = new float[_libSize * _spectrumSize];

            for (int n = 0; n < items.Count; n++)
            {
                for (int i = 0; i < _spectrumSize; i++)
                {
                    _dict[n * _spectrumSize + i] = items[n].Intensities[i];

                    if (items[n].Intensities[i] < 0)
                    {
                        _dict[n * _spectrumSize + i] = 0;
                    }
                }
            }

            _m = new int[] { _spectrumSize };

            _n = new int[] { _libSize };

            _mda = new int[] { _spectrumSize };

            _rnorm = new[] { 0.0f };

            _w = new float[_libSize];

            _zz = new float[_spectrumSize];

            _index = new int[_libSize];

            _mode = new[] { 0 };

            _noTransp = new char[] { 'N' };

            _yesTransp = new char[] { 'T' };

            _alpha = new[] { 1.0f };

            _lda = new int[] { _spectrumSize };

            _incx = new int[] { 1 };

            _beta = new[] { 0.0f };

            _incy = new int[] { 1 };
        }

        /// <summary>
        /// Apply mixture analysis on an mixtured element.
        /// </summary>
        /// <param name="mixtureElt">A mixture element: array of type float.</param>
        /// <returns>A tuple including, a list of position in the library;
        /// the correlation coefficient of the fit; 0 if it exceeds the threshold and 1 if not.</returns>
        public Tuple<List<int>, float, int> ModelEfficient(float[] mixtureElt)
        {
            // nnls_ overwrites its matrix and right-hand side, so it gets copies and _dict stays
            // intact.
            float[] x = new float[_libSize];

            float[] dictCopy = new float[_dict.Count()];

            float[] mix = new float[mixtureElt.Count()];

            DictCopy(dictCopy);

            for (int i = 0; i < mixtureElt.Count(); i++)
            {
                mix[i] = mixtureElt[i];
            }

            int info = nnls_(dictCopy, _mda, _m, _n, mix, x, _rnorm, _w, _zz, _index, _mode);

            Debug.Assert(x.Count() == _libSize);

            List<int> idOfCandidates = new List<int>();

            for (int i = 0; i < _libSize; i++)
            {
                // Weights with magnitude 1e-6 or below are treated as zero and the entry is not a
                // candidate.
                if (Math.Abs(x[i]) > 1e-6)
                {
                    idOfCandidates.Add(i);
                }
            }

            float[] result = new float[_spectrumSize];
                      
            // result = _dict·x, the spectrum rebuilt from the fitted weights. It uses the
            // untouched _dict, not the overwritten copy.
            int retval = dgemv_(_noTransp, _m, _n, _alpha, _dict, _lda, x, _incx, _beta, result, _incy);

           float corr = PearsonCorrelation(_spectrumSize, result, mixtureElt);

            int flag;

            // Only a correlation strictly above the threshold marks the mixture as fully
            // explained.
            if (corr > _threshold)
            {
                flag = 0; //no unknown element
            }
            else
            {
                flag = 1; //unknown element
            }

            return new Tuple<List<int>, float, int>(idOfCandidates, corr, flag);
        }

        /// <summary>
        /// Refine the model generated from ModelEfficient().
        /// </summary>
        /// <param name="idOfCandidates">Input identifier allowed by ModelEfficient().</param>
        /// <param name="mixtureElt">Targeted mixture element.</param>
        /// <param name="corr_max">Correlation value generated from ModelEfficient().</param>
        /// <returns>A tuple that contains the list of reliable candidates and the list of "negative transitions" candidates.</returns>
        public Tuple<List<int>, List<int>> RefineModel(List<int> idOfCandidates, float[] mixtureElt, float corr_max)
        {
            // Each candidate column is scaled to unit Euclidean norm before nnomp. A spectrum that
            // is all zero divides by zero here.
            List<Single>[] copyDictionary = new List<float>[idOfCandidates.Count()];

            int k = 0;

            List<double> originalSqSum = new List<double>();

            foreach (int elt in idOfCandidates)
            {
                copyDictionary[k] = new List<Single>();

                Debug.Assert(elt < _libSize);

                float sq = 0.0f;

                for (int i = elt * _spectrumSize; i < (elt + 1) * _spectrumSize; i++)
                {
                    copyDictionary[k].Add(_dict[i]);

                    sq += _dict[i] * _dict[i];
                }

                double newSqSum = Math.Sqrt(sq);

                originalSqSum.Add(newSqSum);
               
                copyDictionary[k] = copyDictionary[k].Select(x => x / (float)newSqSum).ToList();

                k++;
            }

            float[] newtab = new float[idOfCandidates.Count() * _spectrumSize];

            for (int j = 0; j < idOfCandidates.Count(); j++)
            {
                for (int i = 0; i < _spectrumSize; i++)
                {
                    newtab[j * _spectrumSize + i] = copyDictionary[j][i];
                }
            }

            int m = _spectrumSize;

            int n = idOfCandidates.Count();

            float[] x = new float[n];

            int[] etat = new[] { 0 };

            // The stopping tolerance is ||mixture||·(1 - corr_max). Example: norm 10 and
            // correlation 0.95 give 0.5.
            float epsilon = (float)Norm(mixtureElt);

            epsilon = epsilon * (1.0f - corr_max);

            int info = nnomp(newtab, mixtureElt, m, n, epsilon, x, etat);

            List<int> reliableCandidates = new List<int>();

            int u = 0;

            foreach (var elt in idOfCandidates)
            {
                // nnomp leaves unselected terms negative, so a nonnegative coefficient means the
                // candidate is kept.
                if (x[u] >= 0)
                {
                    reliableCandidates.Add(elt);
                }

                u++;
            }

            List<int> negativeCandidates = new List<int>();

            // etat has one element, so this reports at most one index into idOfCandidates.
            for (int i = 0; i < etat.Count(); i++)
            {
                if (etat[i] < idOfCandidates.Count())
                {
                    negativeCandidates.Add(idOfCandidates[etat[i]]);
                }
            }

            System.Tuple<List<int>, List<int>> retTuple = new Tuple<List<int>, List<int>>(reliableCandidates, negativeCandidates);

            return retTuple;
        }

        /// <summary>
        /// From a reliable list of candidates, generates the weight associate with each
        /// candidate, the total score (wich must be ideally close to 1.0), the norm of
        /// the fitted spectrum, and the pearson's correlation coefficient.
        /// </summary>
        /// <param name="libPos">The list of reliable candidates.</param>
        /// <param name="target_select">Target mixture element.</param>
        /// <returns>See summary.</returns>
        public Tuple<float[], List<float>, double, double, float> ModelStatistics(List<int> libPos, float[] target_select)
        {
            // Fits the target with only the chosen library entries. It returns the raw weights,
            // the weights normalised to sum 1, the residual norm, the residual relative to the
            // target norm, and the Pearson correlation.
            float[] library = new float[libPos.Count() * _spectrumSize];

            ExtractLibrary(_dict, libPos, library);

            float[] b = new float[libPos.Count()];

            int[] m1 = new[] { libPos.Count() };

            // _rnorm and _zz are replaced with fresh arrays, so instance state changes on each
            // call.
            _rnorm = new[] { 0.0f };

            float[] w = new float[libPos.Count()];

            _zz = new float[_spectrumSize];

            int[] index = new int[libPos.Count()];

            int[] mode1 = new[] { 0 };

            float[] plibrary = new float[library.Count()];

            float[] ptarget_selected = new float[target_select.Count()];

            for (int i = 0; i < library.Count(); i++)
            {
                plibrary[i] = library[i];
            }

            for (int i = 0; i < target_select.Count(); i++)
            {
                ptarget_selected[i] = target_select[i];
            }

            int results = nnls_(plibrary, _mda, _m, m1, ptarget_selected, b, _rnorm, w, _zz, index, mode1);

            List<float> weight = new List<float>();

            float w_sum = SumElts(b);

            for (int i = 0; i < b.Count(); i++)
            {
                // If every weight is zero, w_sum is zero and the normalised weights become NaN.
                float newcomp = b[i] / w_sum;

                weight.Add(newcomp);
            }

            float[] pretend_target = new float[target_select.Count()];

            for (int i = 0; i < target_select.Count(); i++)
            {
                pretend_target[i] = target_select[i];
            }

            // With beta -1 and y holding the target, dgemv_ gives library·b - target, which is the
            // residual vector.
            var beta_o = new[] { -1.0f };

            int[] pred_lda = new[] { libPos.Count() };

            int pred_retval = dgemv_(_noTransp, _m, pred_lda, _alpha, library, _lda, b, _incx, beta_o, pretend_target, _incy);

            double residual = Norm(pretend_target);

            double relative_error = residual / Norm(target_select);

            float[] result = new float[_spectrumSize];

            int retval = dgemv_(_noTransp, _m, m1, _alpha, library, _lda, b, _incx, _beta, result, _incy);

            float corr = PearsonCorrelation(_spectrumSize, result, target_select);

            return new Tuple<float[], List<float>, double, double, float>(b, weight, residual, relative_error, corr);
        }

        /// <summary>
        /// Used to select candidate which presences are masive for all the targeted mixtures.
        /// </summary>
        /// <param name="result_lib">List of position of "reliable candidates".</param>
        /// <param name="result_f">The mixture elements fitted.</param>
        /// <param name="unknown">"unknown" parameter.</param>
        /// <returns>A tuple: the first element is the list of positions of the relevant candidates,
        /// the second is the weight of each candidate, the last element
        /// is the residual.</returns>
        public Tuple<List<int>, float[], float[]> CalibrationModel(List<int>[] result_lib, List<float> result_f, int unknown)
        {
            // nbTarget counts the mixture spectra stored in _target, one per block of
            // _spectrumSize values.
            int nbTarget = _target.Count() / _spectrumSize;

            // A list that counts the number of occurrence (the relevance of candidate)
            // when the targeted mixtures are sum up.

            List<Int32> sum = new List<int>();

            // For each library entry, counts how many mixtures chose it. result_lib rows must all
            // have the library's length.
            for (int i = 0; i < result_lib[0].Count(); i++)
            {
                int x = 0;

                for (int j = 0; j < result_lib.Count(); j++)
                {
                    x += result_lib[j][i];
                }

                sum.Add(x);
            }

            // A list of "relevant candidates", within it the weight are significant.

            List<int> pos = new List<int>();

            for (int i = 0; i < sum.Count(); i++)
            {
                // A candidate is kept only if a strict majority of mixtures selected it. Example:
                // with 3 mixtures it needs 2 votes.
                if (sum[i] > nbTarget / 2.0)
                {
                    pos.Add(i);
                }
            }

            // Computation of final weight of relevant candiates.

            float[] weight = new float[pos.Count()];

            // Initialization of the residual array.

            float[] mresidual = new float[_spectrumSize];

            for (int i = 0; i < nbTarget; i++)
            {
                float[] tt = new float[_spectrumSize];

                List<int> interval = new List<int>();

                interval.Add(i);

                ExtractLibrary(_target, interval, tt);

                interval.Clear();

                // Weights are computed only when the last mixture was explained. Otherwise weight
                // stays all zero.
                if (unknown == 0)
                {
                    var result = ModelStatistics(pos, tt);

                    float[] selected_lib = new float[_spectrumSize * pos.Count()];

                    ExtractLibrary(_dict, pos, selected_lib);

                    float[] sq_norms = new float[pos.Count()];

                    float[] diag_norms = new float[pos.Count() * pos.Count()];

                    for (int j = 0; j < pos.Count(); j++)
                    {
                        float x = 0.0f;

                        for (int k = j * _spectrumSize; k < (j + 1) * _spectrumSize; k++)
                        {
                            x += selected_lib[k] * selected_lib[k];
                        }

                        double y = Math.Sqrt(x);

                        sq_norms[j] = (float)y;

                        diag_norms[j * pos.Count() + j] = (float)y;
                    }

                    int[] m2 = new[] { pos.Count() };

                    int[] n2 = new[] { pos.Count() };

                    int[] pre_lda = new[] { pos.Count() };

                    // Multiplies the fitted weights by the norms of their library entries.
                    // Normalising to sum 1 then gives each entry's share.
                    int pre_retval = dgemv_(_noTransp, m2, n2, _alpha, diag_norms, pre_lda, result.Item1, _incx, _beta, weight, _incy);

                    float sum1 = SumElts(weight);

                    // A zero weight sum makes this infinite, and the weights then become NaN or
                    // infinite.
                    sum1 = 1 / sum1;

                    ScalarVectorMultiplication(weight, sum1);
                }
            }

            return new Tuple<List<int>, float[], float[]>(pos, weight, mresidual);
        }

        /// <summary>
        /// The main algorithm.
        /// </summary>
        /// <returns></returns>
        public Tuple<int, List<int>, List<int>, float[], float[]> RamanDeconvolution()
        {
            // Holds the negative candidates of the last mixture only. Each loop pass replaces it.
            List<int> negativeComponents = new List<int>();

            // unknown ends as the flag of the last mixture processed, and CalibrationModel
            // receives that value. It stays -1 if there are no mixtures.
            int unknown = -1;

            int nbTarget = _target.Count() / _spectrumSize;

            List<int>[] result_lib = new List<int>[nbTarget];

            for (int i = 0; i < nbTarget; i++)
            {
                result_lib[i] = new List<int>();

                for (int j = 0; j < _libSize; j++)
                {
                    result_lib[i].Add(0);
                }
            }

            for (int k = 0; k < nbTarget; k++)
            {
                float[] mixtureElt = new float[_spectrumSize];

                List<int> interval = new List<int>();

                interval.Add(k);

                MixtureFragmentCopy(interval, mixtureElt);

                var result_efficient = ModelEfficient(mixtureElt);

                List<int> modelEffCandidates = result_efficient.Item1;

                float modelEffCorr = result_efficient.Item2;

                unknown = result_efficient.Item3;

                List<int> reliableFreeCandidates = new List<int>();

                List<int> negativeFreeCandidates = new List<int>();

                if (unknown == 0)
                {
                    var result_refine = RefineModel(modelEffCandidates, mixtureElt, modelEffCorr);

                    reliableFreeCandidates = result_refine.Item1;

                    negativeFreeCandidates = result_refine.Item2;

                    foreach (int j in reliableFreeCandidates)
                    {
                        // Indices come from idOfCandidates, so they are already nonnegative
                        // library positions.
                        if (j >= 0)
                        {
                            result_lib[k][j] = 1;
                        }
                    }
                }

                negativeComponents = negativeFreeCandidates;
            }

            List<float> result_final = new List<float>();

            var result_calibration = CalibrationModel(result_lib, result_final, unknown);

            List<int> result_pos = result_calibration.Item1;

            float[] weight = result_calibration.Item2;

            float[] residual = result_calibration.Item3;

            var retTuple = new Tuple<int, List<int>, List<int>, float[], float[]>(unknown, result_pos, negativeComponents, weight, residual);

            List<string> names = new List<string>();

            GetMixtureEltName(names, result_pos);

            return retTuple;
        }

        /// <summary>
        /// Copy the library in a generic array of float.
        /// </summary>
        /// <param name="dictCopy">The array of destination.</param>
        public void DictCopy(float[] dictCopy)
        {
            Debug.Assert(dictCopy.Count() == _dict.Count());

            for (int i = 0; i < _dict.Count(); i++)
            {
                dictCopy[i] = _dict[i];
            }
        }
        
        /// <summary>
        /// Extracting parts of the dictionary. Allows main algorithm to work efficiently.
        /// </summary>
        /// <param name="dict">The library to recover fragments from.</param>
        /// <param name="idSelect">List of id of fragments to select.</param>
        /// <param name="selectDict">The output array.</param>
        public void ExtractLibrary(float[] dict, List<int> idSelect, float[] selectDict)
        {
            // selectDict receives the chosen spectra packed back to back, in the order given by
            // idSelect.
            Debug.Assert(idSelect.Count() * _spectrumSize == selectDict.Count());

            int k = 0;

            foreach (int elt in idSelect)
            {
                Debug.Assert(elt < _libSize);

                int j = 0;

                for (int i = elt * _spectrumSize; i < (elt + 1) * _spectrumSize; i++)
                {
                    selectDict[k * _spectrumSize + j] = dict[i];

                    j++;
                }

                k++;
            }
        }

        /// <summary>
        /// Dictionary search allows to return a list of compounds name.
        /// </summary>
        /// <param name="names">A List of string that will be filled with compounds name.</param>
        /// <param name="comp">A list of id leading to the location of compounds"name in the library.</param>
        public void GetMixtureEltName(List<string> names, List<int> comp)
        {
            foreach (int x in comp)
            {
                Debug.Assert(x < _libNames.Count());

                names.Add(_libNames[x]);
            }
        }

        /// <summary>
        /// Allows to copy target element in a generic array of float.
        /// </summary>
        /// <param name="idSelect">The id of element to copy.</param>
        /// <param name="selectDict">The output array.</param>
        public void MixtureFragmentCopy(List<int> idSelect, float[] selectDict)
        {
            Debug.Assert(idSelect.Count() * _spectrumSize == selectDict.Count());

            int k = 0;

            foreach (int elt in idSelect)
            {
                // The index is checked against the library size although it selects a target
                // block.
                Debug.Assert(elt < _libSize);

                int j = 0;

                for (int i = elt * _spectrumSize; i < (elt + 1) * _spectrumSize; i++)
                {
                    selectDict[k * _spectrumSize + j] = _target[i];

                    j++;
                }

                k++;
            }
        }

        /// <summary>
        /// Calculates the euclidean norm of a vector.
        /// </summary>
        /// <param name="array">An array that represents a vector.</param>
        /// <returns></returns>
        public double Norm(float[] array)
        {
            double norm = 0.0;

            for (int i = 0; i < array.Count(); i++)
            {
                // Each square is computed in float before it is added to the double sum.
                norm += array[i] * array[i];
            }

            norm = Math.Sqrt(norm);

            return norm;
        }

        /// <summary>
        /// Calculates the sum of all numbers in an array.
        /// </summary>
        /// <param name="array">An array of numbers.</param>
        /// <returns></returns>
        public float SumElts(float[] array)
        {
            float sum = 0.0f;

            for (int i = 0; i < array.Count(); i++)
            {
                sum += array[i];
            }

            return sum;
        }

        /// <summary>
        /// Does a linear transformation (scalar multiplication) on an array.
        /// </summary>
        /// <param name="array">An array of numbers.</param>
        /// <param name="factor">Factorisation constant.</param>
        public void ScalarVectorMultiplication(float[] array, float factor)
        {
            for (int i = 0; i < array.Count(); i++)
            {
                array[i] *= factor;
            }
        }
    }
}
