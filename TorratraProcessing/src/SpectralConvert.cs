/*
 * Numeric helpers for spectra held as intensity lists: list conversion and element-wise
 * arithmetic, smoothing, a slope-based peak finder with sub-point centres, window matching of
 * found peaks against expected positions, a baseline built from window minima, linear and natural
 * cubic splines, and single-item and group quality measures. Most measures follow one path.
 * Intensities are widened to doubles, PeakFind returns apex points sorted by position, and
 * RegionalPeakFind keeps those inside windows placed at fixed offsets from the tallest peak. The
 * matches are then reduced to a number, which the two item tests also write to
 * SpectrumItem.Comment. Shared state is limited to the _result field written by
 * SplineInterpolator. MultiCorrection opens a file dialog, and DeviceQc hands a text report to
 * RecordHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Records;

namespace Torratra.Processing
{
    /// <summary>
    /// Most methods leave their inputs unchanged and build new lists or arrays. The exceptions are
    /// Baseline, which rewrites the list it is given, SortPoints, which reorders its arrays in
    /// place, and the two item tests, which set SpectrumItem.Comment.
    /// </summary>
    public static class SpectralConvert
    {
        #region Fields

        /// <summary>
        /// Source name passed to SystemLogger.Exception by the methods that catch, log and swallow
        /// exceptions; it does not affect any result.
        /// </summary>
        private const string _logger = "Torratra.Processing.SpectralConvert";
        /// <summary>
        /// Receives the value computed by SplineInterpolator, which returns void. Each call
        /// overwrites it, so concurrent callers would replace each other's value.
        /// </summary>
        private static double _result;
        /// <summary>
        /// Sample knot positions for TestSpline, evenly spaced at 1, so every interval has width 1
        /// and each slope equals the difference of neighbouring values.
        /// </summary>
        private static readonly double[] One = {1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
        /// <summary>
        /// Sample knot values paired by index with One; both arrays have 10 entries, and TestSpline
        /// passes that count as the knot count.
        /// </summary>
        private static readonly double[] Two = {4, 9, 12.6, 13.2, 8.4, 6.3, 2.1, 1.3, 4, 7.6};

        #endregion

        /// <summary>
        /// Conditional("DEBUG") makes the compiler drop every call to this method from builds where
        /// the DEBUG symbol is not defined; the method body itself is still compiled.
        /// </summary>
        [Conditional("DEBUG")]
        public static void TestSpline()
        {
            // Evaluates the linear spline through One/Two at t = 2.5. The search lands in the
            // interval [2, 3], t becomes 0.5, and the value is 9 + 0.5 × 3.6 = 10.8, which is
            // stored in _result.
            SplineInterpolator(One, Two, One.Count(), 2.5);
        }

        /// <summary>
        /// Evaluates, at position t, the piecewise polynomial that BuildLinearSpline packs into one
        /// array, and stores the value in _result. x must be ascending for the bisection to pick
        /// the right interval. Positions at or before the second knot use the first interval, and
        /// positions past the second-to-last knot use the last one, so values outside the knots are
        /// extrapolated from the end segments.
        /// </summary>
        public static void SplineInterpolator(double[] x, double[] y, int N, double t)
        {
            // BuildLinearSpline replaces this array through its ref parameter, so this initial
            // size does not limit the number of knots.
            var c = new double[1000];
            BuildLinearSpline(x, y, N, ref c);
            // c[2] holds the knot count as a double; rounding recovers it as an int without
            // truncating a value stored as, say, 9.999999.
            var n = (int) Math.Round(c[2]);
            // l and r are array indices into the knot table c[3]..c[n + 2]; l starts at the first
            // knot, and r, computed next as 3 + n - 2 + 1 = n + 2, starts at the last.
            var l = 3;
            var r = 3 + n - 2 + 1;
            // Bisection keeps c[l] < t <= c[r] for t inside the knots and stops when l and r are
            // neighbours, so l - 3 is the interval index. With n = 10 and t = 2.5 the pair goes
            // (3, 12) → (3, 7) → (3, 5) → (4, 5).
            while (l != r - 1)
            {
                int m = (l + r)/2;
                if (c[m] >= t)
                    r = m;
                else
                    l = m;
            }
            // Makes t an offset from the interval's left knot, because the stored coefficients are
            // written in that offset rather than in absolute position.
            t -= c[l];
            // Coefficient blocks start after the 3 header slots and the n knots, four doubles per
            // interval. Interval l - 3 starts at 3 + n + 4(l - 3), which is 17 for n = 10 and l =
            // 4.
            int k = 3 + n + 4*(l - 3);
            // Horner form of a + t(b + t(c + t·d)). For blocks written by BuildLinearSpline, c and
            // d are 0, so this is plain linear interpolation: in the TestSpline case 9 + 0.5 ×
            // 3.6.
            _result = c[k] + t*(c[k + 1] + t*(c[k + 2] + t*c[k + 3]));
        }

        /// <summary>
        /// Packs a linear interpolant through n points into one array. c[0] is the array length,
        /// c[1] the offset of the knot table (3), c[2] the knot count, then come the n knot
        /// positions, then for each of the n - 1 intervals the coefficients a, b, c, d of a + b·t +
        /// c·t² + d·t³. Neighbouring x values must differ, since each slope divides by their
        /// difference.
        /// </summary>
        public static void BuildLinearSpline(double[] x, double[] y, int n, ref double[] c)
        {
            // Works on copies, so the caller's x and y arrays are not touched by anything below.
            x = (double[]) x.Clone();
            y = (double[]) y.Clone();
            int i;
            // Length is 3 header slots + n knots + 4 per interval; for n = 10 that is 3 + 10 + 36
            // = 49.
            int b = 3 + n + (n - 1)*4;
            // b - 1 + 1 is just b. The new array replaces whatever the caller passed in c, which
            // is why c is a ref parameter.
            c = new double[b - 1 + 1];
            // Header values are stored as doubles in the same array, so readers round them back to
            // int, as SplineInterpolator does for c[2].
            c[0] = b;
            c[1] = 3;
            c[2] = n;
            for (i = 0; i <= n - 1; i++)
                c[3 + i] = x[i];
            // One block per interval i, spanning x[i] to x[i + 1]; with n = 1 the loop does not
            // run and only the header and the single knot are stored.
            for (i = 0; i <= n - 2; i++)
            {
                c[3 + n + 4*i + 0] = y[i];
                // Slope of the chord across the interval; with Two's values, interval 1 gives
                // (12.6 - 9) / (3 - 2) = 3.6.
                c[3 + n + 4*i + 1] = (y[i + 1] - y[i])/(x[i + 1] - x[i]);
                // Quadratic and cubic terms are zero, so the shared cubic evaluator reduces to a
                // straight line on every interval.
                c[3 + n + 4*i + 2] = 0.0;
                c[3 + n + 4*i + 3] = 0.0;
            }
        }

        /// <summary>
        /// Builds a fixed test series, places it at unit spacing starting at position 400, and
        /// returns a natural cubic spline of it sampled at five points per unit.
        /// </summary>
        public static double[] TestNaturalSpline()
        {
            // The values below are fixed test data; the order in which they are added is the
            // sample order the spline sees.
            var y = new List<double>();
            y.Add(442);
            y.Add(420);
            y.Add(412);
            y.Add(420);
            y.Add(432);
            y.Add(445);
            y.Add(458);
            y.Add(471);
            y.Add(484);
            y.Add(499);
            y.Add(526);
            y.Add(575);
            y.Add(634);
            y.Add(692);
            y.Add(755);
            y.Add(830);
            y.Add(909);
            y.Add(988);
            y.Add(1061);
            y.Add(1115);
            y.Add(1159);
            y.Add(1202);
            y.Add(1238);
            y.Add(1256);
            y.Add(1261);
            y.Add(1262);
            y.Add(1259);
            y.Add(1237);
            y.Add(1199);
            y.Add(1157);
            y.Add(1114);
            y.Add(1065);
            y.Add(1010);
            y.Add(954);
            y.Add(897);
            y.Add(838);
            y.Add(776);
            y.Add(714);
            y.Add(652);
            y.Add(594);
            y.Add(541);
            y.Add(491);
            y.Add(441);
            y.Add(399);
            y.Add(373);
            y.Add(353);
            y.Add(334);
            y.Add(315);
            y.Add(299);
            y.Add(284);
            y.Add(269);
            y.Add(255);
            y.Add(246);
            y.Add(240);
            y.Add(233);
            y.Add(229);
            y.Add(231);
            y.Add(236);
            y.Add(242);
            y.Add(246);
            y.Add(244);
            y.Add(238);
            y.Add(231);
            y.Add(225);
            y.Add(224);
            y.Add(226);
            y.Add(229);
            y.Add(232);
            y.Add(236);
            y.Add(240);
            y.Add(245);
            y.Add(249);
            y.Add(250);
            y.Add(247);
            y.Add(244);
            y.Add(241);
            y.Add(240);
            y.Add(241);
            y.Add(242);
            y.Add(243);
            y.Add(240);
            y.Add(231);
            y.Add(220);
            y.Add(209);
            y.Add(208);
            y.Add(209);
            y.Add(211);
            y.Add(213);
            y.Add(212);
            y.Add(209);
            y.Add(205);
            y.Add(202);
            y.Add(202);
            y.Add(209);
            y.Add(216);
            y.Add(222);
            y.Add(226);
            y.Add(224);
            y.Add(221);
            y.Add(217);
            y.Add(213);
            y.Add(209);
            y.Add(206);
            y.Add(203);
            y.Add(203);
            y.Add(209);
            y.Add(212);
            y.Add(215);
            y.Add(219);
            y.Add(225);
            y.Add(233);
            y.Add(241);
            y.Add(249);
            y.Add(258);
            y.Add(268);
            y.Add(277);
            y.Add(284);
            y.Add(282);
            y.Add(277);
            y.Add(271);
            y.Add(268);
            y.Add(272);
            y.Add(279);
            y.Add(287);
            y.Add(291);
            y.Add(281);
            y.Add(266);
            y.Add(250);
            y.Add(235);
            y.Add(225);
            y.Add(217);
            y.Add(209);
            y.Add(209);
            y.Add(211);
            y.Add(217);
            y.Add(224);
            y.Add(230);
            y.Add(236);
            y.Add(241);
            y.Add(247);
            y.Add(252);
            y.Add(257);
            y.Add(263);
            y.Add(268);
            y.Add(270);
            y.Add(261);
            y.Add(246);
            y.Add(231);
            y.Add(217);
            y.Add(209);
            y.Add(208);
            y.Add(207);
            y.Add(209);
            y.Add(214);
            y.Add(222);
            y.Add(230);
            y.Add(238);
            y.Add(241);
            y.Add(242);
            y.Add(243);
            y.Add(244);
            y.Add(248);
            y.Add(252);
            y.Add(256);
            y.Add(258);
            y.Add(256);
            y.Add(252);
            y.Add(247);
            y.Add(244);
            y.Add(242);
            y.Add(242);
            y.Add(241);
            y.Add(241);
            y.Add(244);
            y.Add(247);
            y.Add(250);
            y.Add(249);
            y.Add(238);
            y.Add(223);
            y.Add(209);
            y.Add(209);
            y.Add(214);
            y.Add(224);
            y.Add(234);
            y.Add(244);
            y.Add(254);
            y.Add(263);
            y.Add(272);
            y.Add(276);
            y.Add(272);
            y.Add(266);
            y.Add(261);
            y.Add(260);
            y.Add(267);
            y.Add(276);
            y.Add(283);
            y.Add(284);
            y.Add(276);
            y.Add(265);
            y.Add(255);
            y.Add(252);
            y.Add(257);
            y.Add(264);
            y.Add(269);
            y.Add(271);
            y.Add(269);
            y.Add(266);
            y.Add(263);
            y.Add(261);
            y.Add(261);
            y.Add(261);
            y.Add(263);
            y.Add(268);
            y.Add(277);
            y.Add(286);
            y.Add(292);
            y.Add(293);
            y.Add(289);
            y.Add(285);
            y.Add(282);
            y.Add(284);
            y.Add(287);
            y.Add(292);
            y.Add(294);
            y.Add(294);
            y.Add(291);
            y.Add(289);
            y.Add(282);
            y.Add(264);
            y.Add(243);
            y.Add(223);
            y.Add(210);
            y.Add(209);
            y.Add(209);
            y.Add(213);
            y.Add(222);
            y.Add(238);
            y.Add(256);
            y.Add(272);
            y.Add(275);
            y.Add(263);
            y.Add(247);
            y.Add(233);
            y.Add(226);
            y.Add(228);
            y.Add(231);
            y.Add(234);
            y.Add(236);
            y.Add(235);
            y.Add(235);
            y.Add(234);
            y.Add(234);
            y.Add(235);
            y.Add(235);
            y.Add(236);
            y.Add(238);
            y.Add(240);
            y.Add(243);
            y.Add(245);
            y.Add(247);
            y.Add(248);
            y.Add(250);
            y.Add(252);
            y.Add(254);
            y.Add(256);
            y.Add(257);
            y.Add(255);
            y.Add(249);
            y.Add(242);
            y.Add(235);
            y.Add(231);
            y.Add(230);
            y.Add(230);
            y.Add(231);
            y.Add(236);
            y.Add(244);
            y.Add(252);
            y.Add(258);
            y.Add(255);
            y.Add(247);
            y.Add(239);
            y.Add(230);
            y.Add(223);
            y.Add(215);
            y.Add(209);
            y.Add(208);
            y.Add(220);
            y.Add(236);
            y.Add(251);
            y.Add(259);
            y.Add(257);
            y.Add(253);
            y.Add(248);
            y.Add(243);
            y.Add(240);
            y.Add(236);
            y.Add(232);
            y.Add(226);
            y.Add(220);
            y.Add(213);
            y.Add(209);
            y.Add(207);
            y.Add(209);
            y.Add(211);
            y.Add(212);
            y.Add(209);
            y.Add(206);
            y.Add(203);
            y.Add(202);
            y.Add(203);
            y.Add(206);
            y.Add(209);
            y.Add(218);
            y.Add(229);
            y.Add(241);
            y.Add(249);
            y.Add(245);
            y.Add(233);
            y.Add(218);
            y.Add(209);
            y.Add(212);
            y.Add(221);
            y.Add(230);
            y.Add(235);
            y.Add(229);
            y.Add(219);
            y.Add(211);
            y.Add(209);
            y.Add(207);
            y.Add(209);
            y.Add(209);
            y.Add(210);
            y.Add(212);
            y.Add(215);
            y.Add(215);
            y.Add(209);
            y.Add(206);
            y.Add(203);
            y.Add(201);
            y.Add(202);
            y.Add(205);
            y.Add(209);
            y.Add(213);
            y.Add(221);
            y.Add(230);
            y.Add(237);
            y.Add(236);
            y.Add(228);
            y.Add(217);
            y.Add(209);
            y.Add(219);
            y.Add(236);
            y.Add(254);
            y.Add(273);
            y.Add(294);
            y.Add(317);
            y.Add(340);
            y.Add(366);
            y.Add(397);
            y.Add(430);
            y.Add(463);
            y.Add(495);
            y.Add(528);
            y.Add(560);
            y.Add(594);
            y.Add(632);
            y.Add(673);
            y.Add(714);
            y.Add(754);
            y.Add(794);
            y.Add(835);
            y.Add(876);
            y.Add(921);
            y.Add(972);
            y.Add(1026);
            y.Add(1088);
            y.Add(1176);
            y.Add(1286);
            y.Add(1403);
            y.Add(1531);
            y.Add(1690);
            y.Add(1865);
            y.Add(2052);
            y.Add(2308);
            y.Add(2696);
            y.Add(3135);
            y.Add(3665);
            y.Add(4524);
            y.Add(5750);
            y.Add(7097);
            y.Add(8730);
            y.Add(11211);
            y.Add(14231);
            y.Add(17358);
            y.Add(20428);
            y.Add(23345);
            y.Add(26199);
            y.Add(28878);
            y.Add(30824);
            y.Add(31787);
            y.Add(32426);
            y.Add(32800);
            y.Add(32383);
            y.Add(31366);
            y.Add(30197);
            y.Add(28833);
            y.Add(26952);
            y.Add(24861);
            y.Add(22724);
            y.Add(20449);
            y.Add(17963);
            y.Add(15410);
            y.Add(12924);
            y.Add(10664);
            y.Add(8592);
            y.Add(6582);
            y.Add(4833);
            y.Add(3804);
            y.Add(3093);
            y.Add(2445);
            y.Add(1942);
            y.Add(1669);
            y.Add(1473);
            y.Add(1295);
            y.Add(1165);
            y.Add(1076);
            y.Add(997);
            y.Add(924);
            y.Add(868);
            y.Add(819);
            y.Add(772);
            y.Add(731);
            y.Add(699);
            y.Add(670);
            y.Add(640);
            y.Add(606);
            y.Add(569);
            y.Add(532);
            y.Add(500);
            y.Add(484);
            y.Add(474);
            y.Add(465);
            y.Add(459);
            y.Add(458);
            y.Add(458);
            y.Add(458);
            y.Add(461);
            y.Add(466);
            y.Add(471);
            y.Add(470);
            y.Add(456);
            y.Add(436);
            y.Add(420);
            y.Add(414);
            y.Add(420);
            y.Add(430);
            y.Add(434);
            y.Add(423);
            y.Add(401);
            y.Add(378);
            y.Add(350);
            y.Add(316);
            y.Add(280);
            y.Add(247);
            y.Add(227);
            y.Add(219);
            y.Add(214);
            y.Add(209);
            y.Add(209);
            y.Add(209);
            y.Add(210);
            y.Add(210);
            y.Add(209);
            y.Add(209);
            y.Add(209);
            y.Add(209);
            y.Add(208);
            y.Add(207);
            y.Add(207);
            y.Add(209);
            y.Add(214);
            y.Add(217);
            y.Add(218);
            y.Add(215);
            y.Add(212);
            y.Add(209);
            y.Add(207);
            y.Add(206);
            y.Add(207);
            y.Add(209);
            y.Add(211);
            y.Add(215);
            y.Add(221);
            y.Add(231);
            y.Add(246);
            y.Add(260);
            y.Add(270);
            y.Add(270);
            y.Add(267);
            y.Add(266);
            y.Add(272);
            y.Add(285);
            y.Add(300);
            y.Add(312);
            y.Add(315);
            y.Add(314);
            y.Add(311);
            y.Add(298);
            y.Add(276);
            y.Add(250);
            y.Add(229);
            y.Add(220);
            y.Add(218);
            y.Add(216);
            y.Add(214);
            y.Add(209);
            y.Add(206);
            y.Add(209);
            y.Add(223);
            y.Add(248);
            y.Add(273);
            y.Add(288);
            y.Add(285);
            y.Add(275);
            y.Add(266);
            y.Add(260);
            y.Add(255);
            y.Add(251);
            y.Add(247);
            y.Add(241);
            y.Add(236);
            y.Add(229);
            y.Add(220);
            y.Add(209);
            y.Add(202);
            y.Add(198);
            y.Add(200);
            y.Add(204);
            y.Add(209);
            y.Add(209);
            y.Add(215);
            y.Add(222);
            y.Add(228);
            y.Add(231);
            y.Add(232);
            y.Add(233);
            y.Add(235);
            y.Add(238);
            y.Add(242);
            y.Add(243);
            y.Add(235);
            y.Add(223);
            y.Add(213);
            y.Add(209);
            y.Add(207);
            y.Add(209);
            y.Add(209);
            y.Add(209);
            y.Add(212);
            y.Add(214);
            y.Add(215);
            y.Add(213);
            y.Add(210);
            y.Add(209);
            y.Add(208);
            y.Add(209);
            y.Add(210);
            y.Add(211);
            y.Add(210);
            y.Add(209);
            y.Add(214);
            y.Add(214);
            y.Add(212);
            y.Add(210);
            y.Add(208);
            y.Add(209);
            y.Add(196);
            y.Add(188);
            y.Add(191);
            y.Add(201);
            y.Add(209);
            y.Add(209);
            y.Add(214);
            y.Add(215);
            y.Add(223);
            y.Add(246);
            y.Add(276);
            y.Add(307);
            y.Add(338);
            y.Add(368);
            y.Add(399);
            y.Add(430);
            y.Add(465);
            y.Add(502);
            y.Add(540);
            y.Add(587);
            y.Add(642);
            y.Add(699);
            y.Add(757);
            y.Add(817);
            y.Add(878);
            y.Add(942);
            y.Add(1014);
            y.Add(1095);
            y.Add(1178);
            y.Add(1264);
            y.Add(1356);
            y.Add(1450);
            y.Add(1554);
            y.Add(1683);
            y.Add(1833);
            y.Add(1991);
            y.Add(2167);
            y.Add(2376);
            y.Add(2596);
            y.Add(2839);
            y.Add(3144);
            y.Add(3488);
            y.Add(3847);
            y.Add(4239);
            y.Add(4676);
            y.Add(5128);
            y.Add(5577);
            y.Add(6019);
            y.Add(6456);
            y.Add(6874);
            y.Add(7219);
            y.Add(7487);
            y.Add(7729);
            y.Add(7911);
            y.Add(7950);
            y.Add(7936);
            y.Add(7887);
            y.Add(7736);
            y.Add(7502);
            y.Add(7238);
            y.Add(6918);
            y.Add(6501);
            y.Add(6050);
            y.Add(5604);
            y.Add(5176);
            y.Add(4758);
            y.Add(4349);
            y.Add(3961);
            y.Add(3602);
            y.Add(3252);
            y.Add(2923);
            y.Add(2647);
            y.Add(2395);
            y.Add(2158);
            y.Add(1970);
            y.Add(1824);
            y.Add(1691);
            y.Add(1568);
            y.Add(1459);
            y.Add(1357);
            y.Add(1259);
            y.Add(1172);
            y.Add(1093);
            y.Add(1016);
            y.Add(946);
            y.Add(883);
            y.Add(824);
            y.Add(770);
            y.Add(728);
            y.Add(691);
            y.Add(653);
            y.Add(612);
            y.Add(568);
            y.Add(524);
            y.Add(488);
            y.Add(465);
            y.Add(447);
            y.Add(432);
            y.Add(426);
            y.Add(425);
            y.Add(421);
            y.Add(404);
            y.Add(374);
            y.Add(340);
            y.Add(311);
            y.Add(293);
            y.Add(279);
            y.Add(267);
            y.Add(263);
            y.Add(263);
            y.Add(262);
            y.Add(255);
            y.Add(239);
            y.Add(221);
            y.Add(209);
            y.Add(216);
            y.Add(229);
            y.Add(242);
            y.Add(250);
            y.Add(256);
            y.Add(260);
            y.Add(262);
            y.Add(260);
            y.Add(256);
            y.Add(250);
            y.Add(240);
            y.Add(228);
            y.Add(217);
            y.Add(211);
            y.Add(209);
            y.Add(209);
            y.Add(211);
            y.Add(217);
            y.Add(225);
            y.Add(231);
            y.Add(234);
            y.Add(234);
            y.Add(234);
            y.Add(234);
            y.Add(234);
            y.Add(233);
            y.Add(232);
            y.Add(231);
            y.Add(229);
            y.Add(226);
            y.Add(220);
            y.Add(213);
            y.Add(208);
            y.Add(209);
            y.Add(215);
            y.Add(221);
            y.Add(227);
            y.Add(230);
            y.Add(233);
            y.Add(234);
            y.Add(235);
            y.Add(234);
            y.Add(238);
            y.Add(252);
            y.Add(274);
            y.Add(297);
            y.Add(321);
            y.Add(344);
            y.Add(368);
            y.Add(389);
            y.Add(405);
            y.Add(420);
            y.Add(444);
            y.Add(493);
            y.Add(556);
            y.Add(625);
            y.Add(706);
            y.Add(799);
            y.Add(899);
            y.Add(1019);
            y.Add(1173);
            y.Add(1339);
            y.Add(1510);
            y.Add(1696);
            y.Add(1887);
            y.Add(2066);
            y.Add(2203);
            y.Add(2309);
            y.Add(2393);
            y.Add(2423);
            y.Add(2383);
            y.Add(2318);
            y.Add(2235);
            y.Add(2112);
            y.Add(1975);
            y.Add(1836);
            y.Add(1697);
            y.Add(1557);
            y.Add(1412);
            y.Add(1251);
            y.Add(1075);
            y.Add(901);
            y.Add(750);
            y.Add(637);
            y.Add(536);
            y.Add(449);
            y.Add(400);
            y.Add(363);
            y.Add(332);
            y.Add(313);
            y.Add(301);
            y.Add(293);
            y.Add(289);
            y.Add(289);
            y.Add(289);
            y.Add(281);
            y.Add(260);
            y.Add(234);
            y.Add(214);
            y.Add(209);
            y.Add(209);
            y.Add(204);
            y.Add(202);
            y.Add(201);
            y.Add(202);
            y.Add(204);
            y.Add(209);
            y.Add(212);
            y.Add(214);
            y.Add(215);
            y.Add(214);
            y.Add(213);
            y.Add(209);
            y.Add(204);
            y.Add(200);
            y.Add(199);
            y.Add(200);
            y.Add(203);
            y.Add(209);
            y.Add(223);
            y.Add(235);
            y.Add(236);
            y.Add(225);
            y.Add(212);
            y.Add(209);
            y.Add(217);
            y.Add(232);
            y.Add(241);
            y.Add(234);
            y.Add(220);
            y.Add(209);
            y.Add(210);
            y.Add(217);
            y.Add(223);
            y.Add(222);
            y.Add(215);
            y.Add(209);
            y.Add(202);
            y.Add(208);
            y.Add(217);
            y.Add(222);
            y.Add(217);
            y.Add(209);
            y.Add(225);
            y.Add(252);
            y.Add(284);
            y.Add(322);
            y.Add(374);
            y.Add(436);
            y.Add(498);
            y.Add(554);
            y.Add(606);
            y.Add(661);
            y.Add(734);
            y.Add(827);
            y.Add(928);
            y.Add(1036);
            y.Add(1154);
            y.Add(1277);
            y.Add(1412);
            y.Add(1575);
            y.Add(1748);
            y.Add(1935);
            y.Add(2157);
            y.Add(2398);
            y.Add(2656);
            y.Add(2960);
            y.Add(3295);
            y.Add(3640);
            y.Add(3994);
            y.Add(4356);
            y.Add(4720);
            y.Add(5078);
            y.Add(5430);
            y.Add(5767);
            y.Add(6042);
            y.Add(6208);
            y.Add(6334);
            y.Add(6415);
            y.Add(6392);
            y.Add(6330);
            y.Add(6229);
            y.Add(6027);
            y.Add(5778);
            y.Add(5511);
            y.Add(5210);
            y.Add(4887);
            y.Add(4554);
            y.Add(4201);
            y.Add(3832);
            y.Add(3467);
            y.Add(3134);
            y.Add(2834);
            y.Add(2549);
            y.Add(2289);
            y.Add(2062);
            y.Add(1849);
            y.Add(1658);
            y.Add(1506);
            y.Add(1368);
            y.Add(1243);
            y.Add(1148);
            y.Add(1063);
            y.Add(983);
            y.Add(912);
            y.Add(847);
            y.Add(783);
            y.Add(726);
            y.Add(671);
            y.Add(622);
            y.Add(586);
            y.Add(560);
            y.Add(533);
            y.Add(499);
            y.Add(457);
            y.Add(417);
            y.Add(389);
            y.Add(375);
            y.Add(363);
            y.Add(349);
            y.Add(330);
            y.Add(309);
            y.Add(289);
            y.Add(270);
            y.Add(252);
            y.Add(235);
            y.Add(222);
            y.Add(212);
            y.Add(209);
            y.Add(226);
            y.Add(250);
            y.Add(269);
            y.Add(272);
            y.Add(269);
            y.Add(271);
            y.Add(286);
            y.Add(308);
            y.Add(328);
            y.Add(338);
            y.Add(342);
            y.Add(351);
            y.Add(378);
            y.Add(418);
            y.Add(460);
            y.Add(503);
            y.Add(545);
            y.Add(587);
            y.Add(630);
            y.Add(673);
            y.Add(717);
            y.Add(761);
            y.Add(805);
            y.Add(849);
            y.Add(889);
            y.Add(926);
            y.Add(960);
            y.Add(989);
            y.Add(1012);
            y.Add(1031);
            y.Add(1038);
            y.Add(1028);
            y.Add(1011);
            y.Add(993);
            y.Add(973);
            y.Add(951);
            y.Add(915);
            y.Add(851);
            y.Add(777);
            y.Add(710);
            y.Add(658);
            y.Add(612);
            y.Add(565);
            y.Add(518);
            y.Add(470);
            y.Add(424);
            y.Add(383);
            y.Add(344);
            y.Add(306);
            y.Add(273);
            y.Add(240);
            y.Add(209);
            y.Add(206);
            y.Add(203);
            y.Add(209);
            y.Add(214);
            y.Add(231);
            y.Add(246);
            y.Add(252);
            y.Add(254);
            y.Add(251);
            y.Add(240);
            y.Add(223);
            y.Add(209);
            y.Add(209);
            y.Add(210);
            y.Add(214);
            y.Add(225);
            y.Add(239);
            y.Add(252);
            y.Add(258);
            y.Add(261);
            y.Add(263);
            y.Add(270);
            y.Add(280);
            y.Add(293);
            y.Add(309);
            y.Add(328);
            y.Add(347);
            y.Add(362);
            y.Add(375);
            y.Add(387);
            y.Add(399);
            y.Add(412);
            y.Add(427);
            y.Add(450);
            y.Add(479);
            y.Add(510);
            y.Add(541);
            y.Add(572);
            y.Add(605);
            y.Add(647);
            y.Add(694);
            y.Add(747);
            y.Add(811);
            y.Add(884);
            y.Add(961);
            y.Add(1042);
            y.Add(1126);
            y.Add(1217);
            y.Add(1325);
            y.Add(1446);
            y.Add(1566);
            y.Add(1678);
            y.Add(1785);
            y.Add(1898);
            y.Add(2035);
            y.Add(2189);
            y.Add(2348);
            y.Add(2512);
            y.Add(2679);
            y.Add(2849);
            y.Add(3030);
            y.Add(3218);
            y.Add(3419);
            y.Add(3655);
            y.Add(3911);
            y.Add(4160);
            y.Add(4381);
            y.Add(4586);
            y.Add(4795);
            y.Add(5027);
            y.Add(5268);
            y.Add(5484);
            y.Add(5625);
            y.Add(5730);
            y.Add(5807);
            y.Add(5821);
            y.Add(5807);
            y.Add(5758);
            y.Add(5620);
            y.Add(5446);
            y.Add(5254);
            y.Add(5021);
            y.Add(4771);
            y.Add(4506);
            y.Add(4206);
            y.Add(3895);
            y.Add(3597);
            y.Add(3331);
            y.Add(3078);
            y.Add(2846);
            y.Add(2652);
            y.Add(2475);
            y.Add(2318);
            y.Add(2191);
            y.Add(2075);
            y.Add(1961);
            y.Add(1850);
            y.Add(1744);
            y.Add(1652);
            y.Add(1577);
            y.Add(1507);
            y.Add(1434);
            y.Add(1358);
            y.Add(1279);
            y.Add(1193);
            y.Add(1100);
            y.Add(1006);
            y.Add(916);
            y.Add(829);
            y.Add(753);
            y.Add(710);
            y.Add(690);
            y.Add(675);
            y.Add(656);
            y.Add(635);
            y.Add(613);
            y.Add(593);
            y.Add(572);
            y.Add(548);
            y.Add(514);
            y.Add(476);
            y.Add(443);
            y.Add(422);
            y.Add(407);
            y.Add(389);
            y.Add(366);
            y.Add(341);
            y.Add(315);
            y.Add(287);
            y.Add(259);
            y.Add(233);
            y.Add(209);
            y.Add(195);
            y.Add(190);
            y.Add(197);
            y.Add(205);
            y.Add(210);
            y.Add(209);
            y.Add(216);
            y.Add(213);
            y.Add(204);
            y.Add(196);
            y.Add(199);
            y.Add(209);
            y.Add(209);
            y.Add(206);
            y.Add(201);
            y.Add(198);
            y.Add(202);
            y.Add(209);
            y.Add(209);
            y.Add(211);
            y.Add(215);
            y.Add(218);
            y.Add(221);
            y.Add(224);
            y.Add(222);
            y.Add(215);
            y.Add(209);
            y.Add(213);
            y.Add(228);
            y.Add(242);
            y.Add(246);
            y.Add(240);
            y.Add(232);
            y.Add(223);
            y.Add(215);
            y.Add(209);
            y.Add(214);
            y.Add(223);
            y.Add(234);
            y.Add(246);
            y.Add(257);
            y.Add(263);
            y.Add(258);
            y.Add(251);
            y.Add(247);
            y.Add(250);
            y.Add(253);
            y.Add(255);
            y.Add(255);
            y.Add(251);
            y.Add(241);
            y.Add(224);
            y.Add(210);
            y.Add(209);
            y.Add(212);
            y.Add(217);
            y.Add(221);
            y.Add(224);
            y.Add(230);
            y.Add(238);
            y.Add(247);
            y.Add(250);
            y.Add(247);
            y.Add(241);
            y.Add(237);
            y.Add(235);
            y.Add(233);
            y.Add(228);
            y.Add(223);
            y.Add(217);
            y.Add(212);
            y.Add(209);
            y.Add(209);
            y.Add(220);
            y.Add(233);
            y.Add(241);
            y.Add(238);
            y.Add(231);
            y.Add(227);
            y.Add(227);
            y.Add(227);
            y.Add(227);
            y.Add(227);
            y.Add(225);
            y.Add(220);
            y.Add(214);
            y.Add(209);
            y.Add(217);
            y.Add(227);
            y.Add(230);
            y.Add(222);
            y.Add(211);
            y.Add(209);
            y.Add(213);
            y.Add(222);
            y.Add(231);
            y.Add(240);
            y.Add(250);
            y.Add(257);
            y.Add(264);
            y.Add(264);
            y.Add(249);
            y.Add(228);
            y.Add(212);
            y.Add(208);
            y.Add(209);
            y.Add(218);
            y.Add(236);
            y.Add(253);
            y.Add(257);
            y.Add(250);
            y.Add(242);
            y.Add(240);
            y.Add(241);
            y.Add(242);
            y.Add(239);
            y.Add(234);
            y.Add(227);
            y.Add(217);
            y.Add(209);
            y.Add(209);
            y.Add(219);
            y.Add(228);
            y.Add(226);
            y.Add(218);
            y.Add(215);
            y.Add(231);
            y.Add(253);
            y.Add(258);
            y.Add(236);
            y.Add(210);
            y.Add(209);
            y.Add(235);
            y.Add(262);
            y.Add(273);
            y.Add(270);
            y.Add(260);
            y.Add(241);
            y.Add(219);
            y.Add(209);
            y.Add(220);
            y.Add(235);
            y.Add(236);
            y.Add(222);
            y.Add(209);
            y.Add(215);
            y.Add(233);
            y.Add(249);
            y.Add(251);
            y.Add(247);
            y.Add(244);
            y.Add(243);
            y.Add(243);
            y.Add(243);
            y.Add(244);
            y.Add(243);
            y.Add(233);
            y.Add(219);
            y.Add(209);
            y.Add(211);
            y.Add(218);
            y.Add(226);
            y.Add(233);
            y.Add(241);
            y.Add(251);
            y.Add(263);
            y.Add(273);
            y.Add(280);
            y.Add(285);
            y.Add(284);
            y.Add(273);
            y.Add(259);
            y.Add(249);
            y.Add(244);
            y.Add(243);
            y.Add(250);
            y.Add(262);
            y.Add(273);
            y.Add(277);
            y.Add(279);
            y.Add(283);
            y.Add(288);
            y.Add(293);
            y.Add(293);
            y.Add(288);
            y.Add(287);
            y.Add(299);
            y.Add(318);
            y.Add(327);
            y.Add(315);
            y.Add(297);
            y.Add(284);
            y.Add(278);
            y.Add(275);
            y.Add(274);
            y.Add(274);
            y.Add(272);
            y.Add(265);
            y.Add(257);
            y.Add(254);
            y.Add(255);
            y.Add(262);
            y.Add(276);
            y.Add(295);
            y.Add(305);
            y.Add(286);
            y.Add(259);
            y.Add(239);
            y.Add(232);
            y.Add(229);
            y.Add(230);
            y.Add(232);
            y.Add(234);
            y.Add(236);
            y.Add(238);
            y.Add(245);
            y.Add(258);
            y.Add(269);
            y.Add(269);
            y.Add(260);
            y.Add(250);
            y.Add(244);
            y.Add(239);
            y.Add(234);
            y.Add(228);
            y.Add(224);
            y.Add(229);
            y.Add(242);
            y.Add(248);
            y.Add(233);
            y.Add(213);
            y.Add(209);
            y.Add(229);
            y.Add(252);
            y.Add(257);
            y.Add(250);
            y.Add(240);
            y.Add(234);
            y.Add(229);
            y.Add(222);
            y.Add(214);
            y.Add(209);
            y.Add(215);
            y.Add(229);
            y.Add(237);
            y.Add(226);
            y.Add(212);
            y.Add(209);
            y.Add(220);
            y.Add(232);
            y.Add(233);
            y.Add(227);
            y.Add(223);
            y.Add(222);
            y.Add(224);
            y.Add(232);
            y.Add(245);
            y.Add(254);
            y.Add(249);
            y.Add(235);
            y.Add(224);
            y.Add(218);
            y.Add(213);
            y.Add(209);
            y.Add(207);
            y.Add(206);
            y.Add(208);
            y.Add(211);
            y.Add(211);
            y.Add(209);
            y.Add(209);
            y.Add(218);
            y.Add(232);
            y.Add(242);
            y.Add(240);
            y.Add(233);
            y.Add(225);
            y.Add(215);
            y.Add(209);
            y.Add(218);
            y.Add(231);
            y.Add(239);
            y.Add(239);
            y.Add(237);
            y.Add(236);
            y.Add(236);
            y.Add(237);
            y.Add(239);
            y.Add(240);
            y.Add(233);
            y.Add(219);
            y.Add(208);
            y.Add(209);
            y.Add(214);
            y.Add(223);
            y.Add(235);
            y.Add(248);
            y.Add(260);
            y.Add(270);
            y.Add(280);
            y.Add(290);
            y.Add(299);
            y.Add(304);
            y.Add(303);
            y.Add(297);
            y.Add(283);
            y.Add(265);
            y.Add(252);
            y.Add(247);
            y.Add(244);
            y.Add(243);
            y.Add(243);
            y.Add(246);
            y.Add(253);
            y.Add(261);
            y.Add(267);
            y.Add(272);
            y.Add(276);
            y.Add(280);
            y.Add(282);
            y.Add(277);
            y.Add(266);
            y.Add(252);
            y.Add(237);
            y.Add(223);
            y.Add(221);
            y.Add(236);
            y.Add(252);
            y.Add(259);
            y.Add(260);
            y.Add(262);
            y.Add(267);
            y.Add(271);
            y.Add(272);
            y.Add(271);
            y.Add(269);
            y.Add(268);
            y.Add(266);
            y.Add(266);
            y.Add(267);
            y.Add(267);
            y.Add(264);
            y.Add(261);
            y.Add(259);
            y.Add(260);
            y.Add(260);
            y.Add(256);
            y.Add(251);
            y.Add(256);
            y.Add(273);
            y.Add(289);
            y.Add(293);
            y.Add(288);
            y.Add(279);
            y.Add(266);
            y.Add(252);
            y.Add(245);
            y.Add(242);
            y.Add(240);
            y.Add(235);
            y.Add(233);
            y.Add(241);
            y.Add(256);
            y.Add(262);
            y.Add(249);
            y.Add(234);
            y.Add(241);
            y.Add(266);
            y.Add(287);
            y.Add(287);
            y.Add(280);
            y.Add(278);
            y.Add(279);
            y.Add(278);
            y.Add(270);
            y.Add(259);
            y.Add(253);
            y.Add(252);
            y.Add(252);
            y.Add(254);
            y.Add(256);
            y.Add(255);
            y.Add(250);
            y.Add(241);
            y.Add(224);
            y.Add(209);
            y.Add(212);
            y.Add(237);
            y.Add(256);
            y.Add(244);
            y.Add(221);
            y.Add(209);
            y.Add(210);
            y.Add(219);
            y.Add(237);
            y.Add(258);
            y.Add(272);
            y.Add(277);
            y.Add(275);
            y.Add(262);
            y.Add(246);
            y.Add(235);
            y.Add(230);
            y.Add(225);
            y.Add(219);
            y.Add(214);
            y.Add(218);
            y.Add(232);
            y.Add(246);
            y.Add(249);
            y.Add(248);
            y.Add(245);
            y.Add(241);
            y.Add(243);
            y.Add(261);
            y.Add(281);
            y.Add(284);
            y.Add(269);
            y.Add(251);
            y.Add(239);
            y.Add(232);
            y.Add(228);
            y.Add(227);
            y.Add(231);
            y.Add(243);
            y.Add(255);
            y.Add(261);
            y.Add(260);
            y.Add(256);
            y.Add(250);
            y.Add(244);
            y.Add(243);
            y.Add(245);
            y.Add(247);
            y.Add(247);
            y.Add(245);
            y.Add(242);
            y.Add(237);
            y.Add(233);
            y.Add(231);
            y.Add(230);
            y.Add(235);
            y.Add(242);
            y.Add(250);
            y.Add(258);
            y.Add(265);
            y.Add(271);
            y.Add(273);
            y.Add(267);
            y.Add(251);
            y.Add(238);
            y.Add(244);
            y.Add(256);
            y.Add(262);
            y.Add(262);
            y.Add(261);
            y.Add(264);
            y.Add(268);
            y.Add(273);
            y.Add(277);
            y.Add(280);
            y.Add(282);
            y.Add(282);
            y.Add(282);
            y.Add(282);
            y.Add(280);
            y.Add(276);
            y.Add(271);
            y.Add(266);
            y.Add(262);
            y.Add(260);
            y.Add(260);
            y.Add(263);
            y.Add(267);
            y.Add(271);
            y.Add(271);
            y.Add(268);
            y.Add(266);
            y.Add(267);
            y.Add(267);
            y.Add(262);
            y.Add(251);
            y.Add(237);
            y.Add(220);
            y.Add(209);
            y.Add(217);
            y.Add(233);
            y.Add(235);
            y.Add(223);
            y.Add(213);
            y.Add(223);
            y.Add(238);
            y.Add(246);
            y.Add(248);
            y.Add(252);
            y.Add(260);
            y.Add(264);
            y.Add(250);
            y.Add(228);
            y.Add(213);
            y.Add(211);
            y.Add(212);
            y.Add(211);
            y.Add(212);
            y.Add(222);
            y.Add(241);
            y.Add(256);
            y.Add(259);
            y.Add(257);
            y.Add(252);
            y.Add(246);
            y.Add(241);
            y.Add(237);
            y.Add(231);
            y.Add(220);
            y.Add(209);
            y.Add(209);
            y.Add(209);
            y.Add(211);
            y.Add(214);
            y.Add(218);
            y.Add(225);
            y.Add(233);
            y.Add(239);
            y.Add(243);
            y.Add(241);
            y.Add(226);
            y.Add(209);
            y.Add(205);
            y.Add(209);
            y.Add(211);
            y.Add(218);
            y.Add(227);
            y.Add(237);
            y.Add(246);
            y.Add(249);
            y.Add(245);
            y.Add(241);
            y.Add(238);
            y.Add(238);
            y.Add(242);
            y.Add(248);
            y.Add(249);
            y.Add(241);
            y.Add(235);
            y.Add(244);
            y.Add(256);
            y.Add(262);
            y.Add(262);
            y.Add(263);
            y.Add(265);
            y.Add(266);
            y.Add(257);
            y.Add(246);
            y.Add(246);
            y.Add(255);
            y.Add(258);
            y.Add(240);
            y.Add(220);
            y.Add(217);
            y.Add(223);
            y.Add(229);
            y.Add(235);
            y.Add(243);
            y.Add(258);
            y.Add(272);
            y.Add(272);
            y.Add(263);
            y.Add(257);
            y.Add(256);
            y.Add(253);
            y.Add(241);
            y.Add(229);
            y.Add(226);
            y.Add(230);
            y.Add(231);
            y.Add(225);
            y.Add(220);
            y.Add(225);
            y.Add(231);
            y.Add(230);
            y.Add(225);
            y.Add(225);
            y.Add(238);
            y.Add(249);
            y.Add(247);
            y.Add(240);
            y.Add(233);
            y.Add(227);
            y.Add(225);
            y.Add(226);
            y.Add(229);
            y.Add(234);
            y.Add(239);
            y.Add(237);
            y.Add(231);
            y.Add(225);
            y.Add(223);
            y.Add(223);
            y.Add(227);
            y.Add(231);
            y.Add(232);
            y.Add(230);
            y.Add(224);
            y.Add(214);
            y.Add(209);
            y.Add(220);
            y.Add(237);
            y.Add(249);
            y.Add(254);
            y.Add(253);
            y.Add(243);
            y.Add(233);
            y.Add(231);
            y.Add(233);
            y.Add(236);
            y.Add(239);
            y.Add(234);
            y.Add(219);
            y.Add(209);
            y.Add(217);
            y.Add(233);
            y.Add(251);
            y.Add(266);
            y.Add(268);
            y.Add(253);
            y.Add(239);
            y.Add(239);
            y.Add(241);
            y.Add(239);
            y.Add(235);
            y.Add(233);
            y.Add(232);
            y.Add(231);
            y.Add(229);
            y.Add(231);
            y.Add(242);
            y.Add(255);
            y.Add(261);
            y.Add(259);
            y.Add(255);
            y.Add(251);
            y.Add(245);
            y.Add(238);
            y.Add(230);
            y.Add(220);
            y.Add(210);
            y.Add(209);
            y.Add(218);
            y.Add(226);
            y.Add(225);
            y.Add(227);
            y.Add(243);
            y.Add(264);
            y.Add(273);
            y.Add(268);
            y.Add(257);
            y.Add(243);
            y.Add(232);
            y.Add(233);
            y.Add(236);
            y.Add(233);
            y.Add(228);
            y.Add(227);
            y.Add(233);
            y.Add(239);
            y.Add(243);
            y.Add(245);
            y.Add(217);
            y.Add(247);
            y.Add(241);
            y.Add(231);
            y.Add(229);
            y.Add(238);
            y.Add(243);
            y.Add(230);
            y.Add(213);
            y.Add(209);
            y.Add(212);
            y.Add(216);
            y.Add(220);
            y.Add(223);
            y.Add(224);
            y.Add(226);
            y.Add(229);
            y.Add(232);
            y.Add(235);
            y.Add(235);
            y.Add(227);
            y.Add(209);
            y.Add(209);
            y.Add(210);
            y.Add(216);
            y.Add(216);
            y.Add(217);
            y.Add(226);
            y.Add(239);
            y.Add(251);
            y.Add(260);
            y.Add(264);
            y.Add(258);
            y.Add(252);
            y.Add(257);
            y.Add(262);
            y.Add(257);
            y.Add(244);
            y.Add(238);
            y.Add(241);
            y.Add(248);
            y.Add(252);
            y.Add(257);
            y.Add(265);
            y.Add(271);
            y.Add(265);
            y.Add(252);
            y.Add(240);
            y.Add(232);
            y.Add(230);
            y.Add(236);
            y.Add(245);
            y.Add(255);
            y.Add(264);
            y.Add(268);
            y.Add(269);
            y.Add(273);
            y.Add(282);
            y.Add(287);
            y.Add(283);
            y.Add(271);
            y.Add(244);
            y.Add(218);
            y.Add(217);
            y.Add(229);
            y.Add(234);
            y.Add(227);
            y.Add(224);
            y.Add(230);
            y.Add(238);
            y.Add(246);
            y.Add(252);
            y.Add(256);
            y.Add(256);
            y.Add(248);
            y.Add(234);
            y.Add(220);
            y.Add(211);
            y.Add(209);
            y.Add(218);
            y.Add(231);
            y.Add(241);
            y.Add(251);
            y.Add(260);
            y.Add(267);
            y.Add(266);
            y.Add(258);
            y.Add(250);
            y.Add(247);
            y.Add(246);
            y.Add(244);
            y.Add(240);
            y.Add(233);
            y.Add(225);
            y.Add(223);
            y.Add(226);
            y.Add(228);
            y.Add(227);
            y.Add(233);
            y.Add(253);
            y.Add(270);
            y.Add(264);
            y.Add(247);
            y.Add(229);
            y.Add(212);
            y.Add(209);
            y.Add(215);
            y.Add(218);
            y.Add(212);
            y.Add(211);
            y.Add(227);
            y.Add(243);
            y.Add(245);
            y.Add(241);
            y.Add(235);
            y.Add(229);
            y.Add(226);
            y.Add(225);
            y.Add(231);
            y.Add(242);
            y.Add(250);
            y.Add(244);
            y.Add(237);
            y.Add(241);
            y.Add(252);
            y.Add(273);
            y.Add(294);
            y.Add(295);
            y.Add(276);
            // x is the same list object as y, not a copy, so the spline receives the values
            // exactly as added above.
            List<double> x = y;
            // Positions are written as 400, 401, 402, … by index, matching the unit spacing that
            // NaturalCubicSpline's sampling step assumes.
            var z = new double[x.Count];
            for (int i = 0; i < x.Count - 1; i++)
                z[i] = 400 + i;
            // resolutionFactor 5 makes the output five times as long as the input, with samples at
            // offsets 0, 0.2, 0.4, 0.6 and 0.8 past each position.
            NaturalCubicSpline(z, x, out double[] a, 5);
            // a is null if the spline rejected its input, for example when the number of positions
            // and values differ or there are fewer than three values.
            return a;
        }

        /// <summary>
        /// Fits a natural cubic spline, with zero second derivative at both ends, through (x[i],
        /// y[i]) by solving the tridiagonal system for the quadratic coefficients, then samples it
        /// resolutionFactor times per knot. Sampling steps by 1 / resolutionFactor in x units from
        /// each knot, so it fills the space between knots only when they are one unit apart, as
        /// both callers arrange. x must be strictly increasing; equal neighbours make h zero and
        /// the coefficients infinite or NaN.
        /// </summary>
        public static void NaturalCubicSpline(double[] x, List<double> y, out double[] spline, int resolutionFactor = 1)
        {
            // Needs at least three points and exactly one position per value. Otherwise the out
            // array is null, not empty, so callers must check it before use.
            if (y == null || y.Count < 3 || x == null || x.Length != y.Count)
            {
                spline = null;
                return;
            }

            // Taken from http://mathworld.wolfram.com/CubicSpline.html
            int n = x.Length;
            // h[i] is the width of interval i. h[n - 1] keeps its default and is never read,
            // because both sweeps stop at interval n - 2.
            var h = new double[n];
            // Step 1 (not explicitly described in reference)
            for (int i = 0; i < n - 1; i++)
            {
                // For the unit-spaced positions used by the callers every h[i] is 1, which
                // simplifies the terms below.
                h[i] = x[i + 1] - x[i];
            }
            // Step 2
            var z = new double[n];
            // Only interior knots get a row; z[0] and z[n - 1] stay 0 and are covered by the
            // natural end conditions.
            for (int i = 1; i < n - 1; i++)
            {
                // Right-hand side of the system: three times the difference between neighbouring
                // chord slopes at interior knot i. For x = 0, 1, 2 and y = 0, 1, 0 this gives z[1]
                // = 3·(-1) - 3·(1) = -6.
                z[i] = 3 / h[i]*(y[i + 1] - y[i]) - 3 / h[i - 1]*(y[i] - y[i - 1]);
            }
            // Steps 3-7
            var u = new double[n + 1];
            // u is the reduced diagonal, alpha the multiplier carried into the next row, and l the
            // reduced right-hand side of the forward elimination. All three are sized n + 1 so
            // that the end entries at index n can be set.
            var alpha = new double[n + 1];
            var l = new double[n + 1];
            // Row 0 encodes the natural condition c[0] = 0: a unit diagonal, no coupling to row 1,
            // and a zero right-hand side.
            u[0] = 1; alpha[0] = 0; l[0] = 0;
            for (int i = 1; i < n - 1; i++)
            {
                // Diagonal 2(h[i-1] + h[i]), written as 2(x[i+1] - x[i-1]), minus the part
                // eliminated by the previous row. In the three-point example u[1] = 2·2 - 1·0 = 4.
                u[i] = (2 * (x[i + 1] - x[i - 1]) - h[i - 1]*alpha[i - 1]);
                // The coupling to the next unknown, scaled by this row's diagonal; the next row
                // subtracts h[i]·alpha[i] from its own diagonal.
                alpha[i] = h[i] / u[i];
                // Forward-substituted right-hand side; continuing the example, l[1] = (-6 - 1·0) /
                // 4 = -1.5.
                l[i] = (z[i] - h[i - 1]*l[i - 1]) / u[i];
            }
            // Closes the system at the right end. The back substitution below starts from c[n - 1]
            // = 0 rather than reading these entries.
            u[n] = 1; l[n] = 0;
            // Steps 8-12
            var b = new double[n];
            var c = new double[n];
            var d = new double[n];
            // Natural end condition at the last knot: zero curvature.
            c[n - 1] = 0;
            // Back substitution runs from the right end. It gives c at each knot, then the linear
            // term b and the cubic term d of interval i from c[i] and c[i + 1]. Continuing the
            // example, c[1] = -1.5 and c[0] = 0, so b[0] = 1 - 1·(-1.5)/3 = 1.5 and d[0] = -1.5/3
            // = -0.5. At offset 1 that gives 0 + 1.5 + 0 - 0.5 = 1, which is y[1].
            for (int i = n - 2; i >= 0; i--)
            {
                c[i] = l[i] - alpha[i]*c[i + 1];
                // b makes the cubic of interval i pass through y[i + 1] at the interval's far end,
                // given the curvature terms c[i] and c[i + 1].
                b[i] = (y[i + 1] - y[i]) / h[i] - h[i]*(c[i + 1] + 2 * c[i]) / 3;
                // d makes the curvature change linearly from c[i] to c[i + 1] across the interval.
                d[i] = (c[i + 1] - c[i]) / (3 * h[i]);
            }

            // The last knot has no interval of its own. Copying the previous interval's
            // coefficients makes the samples after the last knot follow that interval's slope and
            // curvature instead of forming a flat line.
            c[n - 1] = c[n - 2];
            b[n - 1] = b[n - 2];
            d[n - 1] = d[n - 2];

            // Return a calculated spline, using the normal cubic form with the calculated coefficients
            spline = new double[n * resolutionFactor];

            // One group of resolutionFactor samples per knot, written to spline[l2 ·
            // resolutionFactor + l1], so the value at knot l2 itself lands at index l2 ·
            // resolutionFactor.
            for (int l2 = 0; l2 < n; l2++)
            {
                // base0 cancels out below, since each sample uses only valueX - base0, which
                // equals l1 / resolutionFactor.
                double base0 = x[0] + l2;
                for (int l1 = 0; l1 < resolutionFactor; l1++)
                {
                    // Step between samples. resolutionFactor 0 gives an empty array and this loop
                    // never runs, while a negative value makes the array allocation above throw.
                    double res = 1 / (double)resolutionFactor;
                    double relative = l1 * res;
                    double valueX = base0 + relative;
                    // Evaluates interval l2's cubic at offset dx = l1 / resolutionFactor as y +
                    // b·dx + c·dx² + d·dx³; with factor 20, dx runs 0, 0.05, …, 0.95.
                    spline[l2 * resolutionFactor + l1] = y[l2] + b[l2]*(valueX - base0) + c[l2]*Math.Pow(valueX - base0, 2) + d[l2]*Math.Pow(valueX - base0, 3);
                }
            }
        }

        /// <summary>
        /// Measures the relative height difference between two peaks placed relative to the tallest
        /// peak, for uncalibrated items whose IntTime is within 0.001 of 0.2. Returns 0 when the
        /// item is rejected or the three windows do not yield exactly three matches. Otherwise it
        /// returns a signed percentage and also writes it to item.Comment.
        /// </summary>
        public static double AcetonitrileBalanceTest(SpectrumItem item)
        {
            double result = 0;
            // A missing item or missing intensities return 0, as does every other early exit, so 0
            // does not distinguish a rejection from two equal heights.
            if (item == null || item.Intensities == null) return result;
            if (item.Calibrated) return result;
            // Compares with a tolerance because IntTime is floating-point; 0.2005 passes and 0.202
            // is rejected.
            if (Math.Abs(item.IntTime - 0.2) > 0.001) return result;
            // Widens the float intensities to doubles with scaler 1, so the double overload of
            // PeakFind can be used.
            Convert(item.Intensities, out List<double> intensities);
            // Start position 0 makes each point's X its list index. Threshold 500 keeps only
            // points above 500, and an apex threshold of 0 selects PeakFind's default of 10.
            List<System.Windows.Point> peakPoints = PeakFind(intensities, out List<double> _, 0, 500, 0);
            // find highest peak
            double max = 0;
            double maxval = 0;
            // Strict > keeps the first of equal-height peaks; PeakFind returns points sorted by X,
            // so ties go to the lowest index. With no peaks, max stays 0 and the windows below are
            // placed around 0.
            foreach (Point point in peakPoints)
            {
                if (point.Y <= maxval) continue;
                maxval = point.Y;
                max = point.X;
            }
            // find CN triplet
            double peak1 = max - 143;
            double peak2 = max + 480;
            List<double> peakLocations = new List<double>
            {
                peak1,
                max,
                peak2
            };
            // Default region width 10 keeps points strictly within 5 of each expected position.
            // Every matching point is added, so a window with two candidates changes the count.
            RegionalPeakFind(peakLocations, peakPoints, out List<Point> peaks);

            // Exactly three matches are required; any other count returns 0 and leaves the comment
            // as it was.
            if (peaks.Count != 3) return result;
            double left = 0, right = 0;
            // When each window holds one match, peaks[0] is the match near max - 143 and peaks[2]
            // the one near max + 480; the tallest peak, peaks[1], does not enter the ratio.
            double centerVal = peaks[0].Y;
            double rightVal = peaks[2].Y;
            // Only one of left and right becomes nonzero, and the difference is always taken
            // relative to the larger height. For example, 1000 and 800 give right = -(200 /
            // 1000)·100 = -20, and 800 and 1000 give left = (200 / 1000)·100 = 20.
            if (centerVal > rightVal)
            {
                right = (centerVal - rightVal) / centerVal;
                right *= -100;
            }
            else
            {
                left = (rightVal - centerVal) / rightVal;
                left *= 100;
            }

            // Picks whichever of left and right was set. When both heights are equal, the else
            // branch sets left to 0 and the result is 0.
            result = Math.Abs(left) > Math.Abs(right) ? left : right;

            // Invariant culture writes the decimal separator as '.' whatever the user's locale.
            item.Comment = result.ToString(CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// Measures two peak pairs found relative to the tallest peak. result[0] is the ratio of
        /// the heights above their valley of the pair at max and max + 8. result[1] is the mean
        /// height above their valley of the pair near max + 46 and max + 54. The gating matches
        /// AcetonitrileBalanceTest, and rejected items return {0, 0}.
        /// </summary>
        public static List<double> TolueneResolutionTest(SpectrumItem item)
        {
            // Two slots, ratio first and mean height second; both stay 0 on every early exit.
            List<double> result = new List<double>() {0, 0};
            if (item == null || item.Intensities == null) return result;
            if (item.Calibrated) return result;
            if (Math.Abs(item.IntTime - 0.2) > 0.001) return result;
            Convert(item.Intensities, out List<double> intensities);
            // Same PeakFind settings as the balance test, so X values are list indices, which
            // TwoPeakValleyIntensityFinder needs in order to index intensities.
            List<Point> peakPoints = PeakFind(intensities, out List<double> _, 0, 500, 0);
            // find highest peak
            double max = 0;
            double maxval = 0;
            // Strict > keeps the first of equal-height peaks in X order; with no peaks max stays
            // 0.
            foreach (Point point in peakPoints)
            {
                if (point.Y <= maxval) continue;
                maxval = point.Y;
                max = point.X;
            }
            // find the double peak
            double peak2 = max + 8;
            List<double> peakLocations = new List<double>() { max, peak2 };
            // Matches are grouped by window in list order, so peaks[0] belongs to the window at
            // max when each window holds one match.
            RegionalPeakFind(peakLocations, peakPoints, out List<Point> peaks, 5);

            // Any count other than two, such as a third point inside one window, returns {0, 0}
            // without touching the comment.
            if (peaks.Count != 2) return result;
            // find valley for those two peaks
            double valley = TwoPeakValleyIntensityFinder(peaks[0], peaks[1], intensities);
            // Example: peaks of 5000 and 4000 over a valley of 1000 give left 4000 and right 3000,
            // so result[0] = 4000 / 3000 ≈ 1.333.
            double left = peaks[0].Y - valley;
            double right = peaks[1].Y - valley;
            // find the double peak near 50
            double peak3 = 0;
            double peak4 = 0;
            // Reuses the two-slot list for the second pair's expected positions, 46 and 54 above
            // the tallest peak, with the same 2.5 half-width.
            peakLocations[0] = max + 46;
            peakLocations[1] = max + 54;
            RegionalPeakFind(peakLocations, peakPoints, out peaks, 5);
            // The second pair is optional. Without exactly two matches, peak3 and peak4 stay 0 and
            // result[1] becomes 0, while result[0] is still reported.
            if (peaks.Count == 2)
            {
                valley = TwoPeakValleyIntensityFinder(peaks[0], peaks[1], intensities);
                peak3 = peaks[0].Y - valley;
                peak4 = peaks[1].Y - valley;
            }

            // If right is zero, the ratio follows floating-point rules and becomes infinity or NaN
            // rather than throwing.
            result[0] = left / right;
            result[1] = (peak3 + peak4)/2;
            // Uses the current culture's number format, unlike the balance test, and joins the two
            // values with " : ".
            item.Comment = result[0] + " : " + result[1];
            return result;
        }

        /// <summary>
        /// Returns the highest intensity together with its position, FirstWavenumber + index; the
        /// first occurrence wins on ties. An item without intensities, or with an empty list,
        /// returns the sentinel point (-1000000, -1000000).
        /// </summary>
        private static Point FindMaxPoint(SpectrumItem item)
        {
            Point point = new Point(-1000000, -1000000);
            if (item == null || item.Intensities == null) return point;
            
            List<float> intensities = item.Intensities;
            for (int i = 0; i < intensities.Count; i++)
            {
                if (intensities[i] <= point.Y) continue;
                point.Y = intensities[i];
                // Position is in the item's own units: list index offset by FirstWavenumber.
                point.X = item.FirstWavenumber + i;
            }

            return point;
        }

        /// <summary>
        /// Turns integer offsets from a main peak into absolute positions and keeps every finder
        /// point within 5 of each (region width 10). Results come back grouped by offset, in offset
        /// order, with no marker of which window produced which point.
        /// </summary>
        private static List<Point> FindPeaksFromMain(Point mainPeak, IEnumerable<int> peakOffsets, List<Point> peaksFromFinder)
        {
            List<Point> peaksFound;

            List<Double> peakLocations = peakOffsets
                .Select(peakOffset => mainPeak.X + peakOffset)
                .ToList();

            RegionalPeakFind(peakLocations, peaksFromFinder, out peaksFound, 10);

            return peaksFound;
        }

        /// <summary>
        /// Estimates the width at half height of the tallest peak from a 60-point slice around it,
        /// refined by a cubic spline at 20 samples per point. Returns -88 for a missing item or
        /// missing intensities, and -99 when the measured width is negative or above 25 points.
        /// </summary>
        public static double FwHmSpline(SpectrumItem item)
        {
            double result = -88d;
            if (item == null || item.Intensities == null) return result;

            Point maxPoint = FindMaxPoint(item);
            // Start index of the slice: the maximum's list index minus 30. The slice covers
            // indices max - 30 through max + 29, so GetRange throws when the maximum has fewer
            // than 30 points before it or fewer than 29 after it.
            int minHzValue = (int)maxPoint.X - item.FirstWavenumber - 30;

            // The slice is a separate list, so later steps do not alter item.Intensities.
            List<float> subset = item.Intensities.GetRange(minHzValue, 60);
            double[] x = new double[60];
            for (int i = 0; i < 60; i++)
            {
                // Positions are list indices spaced by 1, matching the spline's fixed sampling
                // step of one unit per knot.
                x[i] = minHzValue + i;
            }
            Convert(subset, out List<double> asDoubles);
            // 60 points at 20 samples each give 1200 values, at index offsets of 0.05 from
            // minHzValue.
            NaturalCubicSpline(x, asDoubles, out double[] spline, 20);

            // find half of max
            double max = spline.Max();
            // Extremes of the sampled curve, not of the raw points. The spline can overshoot the
            // raw values between points, and the half level uses these values; for example, min
            // 1000 and max 9000 give half = 5000.
            double min = spline.Min();
            // This is the level halfway between the minimum and the maximum.
            double half = min + (max - min) / 2;
            // find two locations that == half
            double distA = -1d;
            double distB = -1d;
            int count = spline.Count();

            // Samples within 50 intensity units of the half level count as crossings. The first
            // half of the samples supplies the left edge and the second half the right edge, and
            // in each half the last matching sample wins. Sample 600 (count / 2) belongs to
            // neither half.
            for (int i = 0; i < count; i++)
            {
                double search = spline[i];
                if (i < count / 2 && (search > half - 50 && search < half + 50))
                {
                    // Sample index i converts back to a position as minHzValue + i / 20; i = 490,
                    // for example, gives minHzValue + 24.5.
                    distA = minHzValue + i / 20d;
                }
                if (i > count / 2 && (search > half - 50 && search < half + 50))
                {
                    distB = minHzValue + i / 20d;
                }
            }

            // Both edges share the minHzValue offset, so it cancels out: edges at +24.5 and +34
            // give 9.5. An edge that was never found stays -1.
            result = distB - distA;
            // Widths outside 0 to 25 points are reported as -99, which keeps them distinct from
            // the -88 used for missing input.
            if (result < 0 || result > 25) result = -99d;
            return result;
        }

        /// <summary>
        /// Finds the lowest intensity between two wavenumbers
        /// </summary>
        /// <param name="firstPoint">First Wavenumber</param>
        /// <param name="secondPoint">Second Wavenumber</param>
        /// <param name="intensities">Full list of Intensities</param>
        /// <returns>Intensity</returns>
        private static double TwoPeakValleyIntensityFinder(Point firstPoint, Point secondPoint, List<double> intensities)
        {
            // This is also the result when no index is scanned: a null list, or a first X greater
            // than or equal to the second. Callers see 1000000 rather than an error.
            double result = 1000000;
            if (intensities == null) return result;
            if (firstPoint.X > secondPoint.X) return result;
            // X values are used directly as list indices, which holds only for peaks found with a
            // start position of 0. The scan covers the truncated first X up to, but not including,
            // the second X.
            for (int i = (int)firstPoint.X; i < secondPoint.X; i++)
            {
                if (intensities[i] < result)
                {
                    result = intensities[i];
                }
            }

            return result;
        }

        #region deprecated

        /// <summary>
        /// Sorts x ascending in place and applies every swap to y too, so pairs stay together.
        /// Strictly ascending input is left alone and strictly descending input is reversed;
        /// anything else, including repeated x values, goes through a heap sort. Only the first n
        /// entries are touched.
        /// </summary>
        private static void SortPoints(ref double[] x, ref double[] y, int n)
        {
            #region VARIABLES

            bool b1;
            bool b2;
            int i;
            int j;
            int k;
            double r;

            #endregion

            // Determine Ascending/Descending/Randomness
            b1 = true;
            b2 = true;
            // b1 stays true only if every neighbouring pair is strictly increasing, b2 only if
            // every pair is strictly decreasing. With n of 0 or 1 both stay true and the method
            // returns at once.
            for (i = 1; i <= n - 1; i++)
            {
                b1 = b1 & (x[i] > x[i - 1]);
                b2 = b2 & (x[i] < x[i - 1]);
            }

            if (b1)
                return;
            if (!b2)
            {
                // Essentially random
                if (n == 1)
                    return;
                // Build phase of the heap sort on 1-based positions, where array index = position
                // - 1. Each new element at position i is sifted up past smaller parents at
                // position j / 2, leaving a max-heap in the first i slots.
                i = 2;
                do
                {
                    j = i;
                    while (j != 1)
                    {
                        k = j/2;
                        // A parent smaller than its child is swapped with it, in both x and y, and
                        // the sift continues from the parent's position.
                        if (x[k - 1] < x[j - 1])
                        {
                            r = x[k - 1];
                            x[k - 1] = x[j - 1];
                            x[j - 1] = r;
                            r = y[k - 1];
                            y[k - 1] = y[j - 1];
                            y[j - 1] = r;
                            j = k;
                        }
                        else
                            j = 1;
                    }

                    i = i + 1;
                } while (i <= n);

                // Extraction phase: the largest value at position 1 is swapped to index i, the end
                // of the unsorted part, then the new root is sifted down within positions 1..i.
                i = n - 1;
                do
                {
                    r = x[i];
                    x[i] = x[0];
                    x[0] = r;
                    r = y[i];
                    y[i] = y[0];
                    y[0] = r;
                    j = 1;
                    while (j != 0)
                    {
                        // k is the left child's 1-based position; when it is past i, the element
                        // has no child inside the heap.
                        k = 2*j;
                        if (k > i)
                            j = 0;
                        else
                        {
                            if (k < i)
                            {
                                // When a right child exists, it is chosen if larger; the 1-based
                                // right child k + 1 is array index k.
                                if (x[k] > x[k - 1])
                                    k = k + 1;
                            }

                            // Heap order is restored once the parent is at least as large as its
                            // larger child, so the sift stops.
                            if (x[j - 1] >= x[k - 1])
                                j = 0;
                            else
                            {
                                r = x[k - 1];
                                x[k - 1] = x[j - 1];
                                x[j - 1] = r;
                                r = y[k - 1];
                                y[k - 1] = y[j - 1];
                                y[j - 1] = r;
                                j = k;
                            }
                        }
                    }

                    i = i - 1;
                } while (i >= 1);
            }
            else
            {
                // Reverse the order, fast
                for (i = 0; i <= n - 1; i++)
                {
                    // Strictly descending input only needs the ends swapped toward the middle;
                    // stopping at j <= i keeps pairs from being swapped back.
                    j = n - 1 - i;
                    if (j <= i)
                        break;
                    r = x[i];
                    x[i] = x[j];
                    x[j] = r;
                    r = y[i];
                    y[i] = y[j];
                    y[j] = r;
                }
            }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Produces a new list with the same float values; the cast changes nothing, so this works
        /// as a copy.
        /// </summary>
        public static void Convert(List<float> listInts, out List<float> listFloats)
        {
            listFloats = listInts.Select(i => (float) i).ToList();
        }

        /// <summary>
        /// Widens each int to double in a new list; every int is exactly representable as a double.
        /// </summary>
        public static void Convert(List<int> listInts, out List<double> listDoubles)
        {
            listDoubles = listInts.Select(i => (double) i).ToList();
        }

        /// <summary>
        /// Same widening as the out overload, but a failure, such as a null list, is logged and an
        /// empty list is returned instead of throwing.
        /// </summary>
        public static List<double> Convert(List<int> listInts)
        {
            List<double> result = new List<double>();
            try
            {
                result = listInts.Select(i => (double) i).ToList();
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Convert", e);
            }
            return result;
        }

        /// <summary>
        /// Narrows each double to float. Precision beyond about seven significant digits is lost,
        /// and values beyond the float range become infinity. Failures are logged and give an empty
        /// list.
        /// </summary>
        public static List<float> ConvertDoublesToFloats(List<double> listDoubles)
        {
            List<float> result = new List<float>();
            try
            {
                result = listDoubles.Select(i => (float)i).ToList();
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "ConvertDoublesToFloats", e);
            }

            return result;
        }

        /// <summary>
        /// Each value is multiplied by scaler in double precision and then truncated toward zero,
        /// so 2.7 becomes 2 and -2.7 becomes -2.
        /// </summary>
        public static void Convert(List<float> listFloats, out List<int> listInts, double scaler = 1)
        {
            listInts = listFloats.Select(i => (int) (i*scaler)).ToList();
        }

        /// <summary>
        /// Widens to double after scaling; with the default scaler of 1 this is a plain conversion,
        /// which is how the item tests use it.
        /// </summary>
        public static void Convert(List<float> listFloats, out List<double> listDoubles, double scaler = 1)
        {
            listDoubles = listFloats.Select(i => (double) (i*scaler)).ToList();
        }

        /// <summary>
        /// Same scaling and truncation toward zero as the float-to-int overload; 3.99 with scaler
        /// 10 gives 39.
        /// </summary>
        public static void Convert(List<double> listDoubles, out List<int> listInts, double scaler = 1)
        {
            listInts = listDoubles.Select(i => (int) (i*scaler)).ToList();
        }

        #endregion

        #region Arithmetic

        /// <summary>
        ///     Divides corresponding lists taken from two lists
        /// </summary>
        /// <param name="listDoubles1">Numerators</param>
        /// <param name="listDouble2">Denominators</param>
        /// <param name="dividedDoubles">Divided List</param>
        public static void Divide(List<double> listDoubles1, List<double> listDouble2,
            out List<double> dividedDoubles)
        {
            // Lists of different lengths give null rather than an exception or a partial list, so
            // callers must check for null.
            if (listDoubles1.Count != listDouble2.Count)
            {
                dividedDoubles = null;
                return;
            }
            
            dividedDoubles = new List<double>(listDoubles1.Count);
            // Pairs elements by index. A zero denominator follows floating-point rules and gives
            // infinity, or NaN for 0 / 0, rather than throwing.
            dividedDoubles.AddRange(listDoubles1.Select((t, i) => t/listDouble2[i]));
        }

        /// <summary>
        ///     Divides a list of doubles by a double
        /// </summary>
        /// <param name="listDoubles">List to be divided</param>
        /// <param name="dividedDoubles">Divided List</param>
        /// <param name="divisor">Divisor</param>
        public static void Divide(List<double> listDoubles, out List<double> dividedDoubles,
            double divisor = 1)
        {
            // Divisor defaults to 1, which yields an element-wise copy.
            dividedDoubles = new List<double>(listDoubles.Count);
            dividedDoubles.AddRange(listDoubles.Select(listDouble => listDouble/divisor));
        }

        public static void Multiply(List<double> listDoubles1, List<double> listDouble2,
            out List<double> multipliedDoubles)
        {
            // As with the two-list Divide, lists of unequal length return null.
            if (listDoubles1.Count != listDouble2.Count)
            {
                multipliedDoubles = null;
                return;
            }
            
            multipliedDoubles = new List<double>(listDoubles1.Count);
            // Element-wise product by index; the output has the same length as the inputs.
            multipliedDoubles.AddRange(listDoubles1.Select((t, i) => t*listDouble2[i]));
        }

        /// <summary>
        /// Scales each element by multiplier; the default of 1 gives a copy.
        /// </summary>
        public static void Multiply(List<double> listDoubles,
            out List<double> multipliedDoubles, double multiplier = 1)
        {
            multipliedDoubles = new List<double>(listDoubles.Count);
            multipliedDoubles.AddRange(
                listDoubles.Select(listDouble => listDouble*multiplier));
        }

        public static List<double> Subtract(List<double> listDoubles1, List<double> listDouble2)
        {
            var subtractedDoubles = new List<double>();
            // Unlike Divide and Multiply, unequal lengths give an empty list here, not null.
            if (listDoubles1.Count == listDouble2.Count)
            {
                subtractedDoubles = new List<double>(listDoubles1.Count);
                subtractedDoubles.AddRange(listDoubles1.Select((t, i) => t - listDouble2[i]));
            }

            return subtractedDoubles;
        }

        /// <summary>
        /// Subtracts the same value from every element, so the out list holds differences; the
        /// default of 0 gives a copy.
        /// </summary>
        public static void Subtract(List<double> listDoubles,
            out List<double> multipliedDoubles, double subtrahend = 0)
        {
            multipliedDoubles = new List<double>(listDoubles.Count);
            multipliedDoubles.AddRange(
                listDoubles.Select(listDouble => listDouble - subtrahend));
        }

        public static List<double> Addition(List<double> listDoubles1, List<double> listDouble2)
        {
            var added = new List<double>();
            // Unequal lengths give an empty list, the same as Subtract.
            if (listDoubles1.Count == listDouble2.Count)
            {
                added = new List<double>(listDoubles1.Count);
                added.AddRange(listDoubles1.Select((t, i) => t + listDouble2[i]));
            }

            return added;
        }

        /// <summary>
        /// Adds addend to every element; the default of 0 gives a copy.
        /// </summary>
        public static void Addition(List<double> listDoubles,
            out List<double> multipliedDoubles, double addend = 0)
        {
            multipliedDoubles = new List<double>(listDoubles.Count);
            multipliedDoubles.AddRange(
                listDoubles.Select(listDouble => listDouble + addend));
        }

        /// <summary>
        ///     Normalizes all values in a list of doubles so that the result is
        ///     between 0.0 and 1.0
        /// </summary>
        /// <param name="listDoubles">Input</param>
        /// <param name="normalizeTo">Max value to normalize to (default 1.0)</param>
        /// <returns>Normalized List</returns>
        public static List<double> Normalize(List<double> listDoubles, double normalizeTo = 1)
        {
            // Each element is divided by the list maximum, then multiplied by normalizeTo only
            // when normalizeTo exceeds 1; any value of 1 or below gives the 0..1 scale. For
            // example, {2, 4} with 100 gives {50, 100}. Max is re-evaluated per element, and an
            // empty list gives an empty result because Max is never called. Negative inputs give
            // negative outputs, and an all-zero list gives NaN.
            var normalizedDoubles = new List<double>(listDoubles.Count);
            normalizedDoubles.AddRange(normalizeTo > 1
                ? listDoubles.Select(listDouble => listDouble/listDoubles.Max()*normalizeTo)
                : listDoubles.Select(listDouble => listDouble/listDoubles.Max()));

            return normalizedDoubles;
        }

        #endregion

        #region Calculations

        /// <summary>
        /// Pearson Correlation validates data points forming a linear trend line with R^2 (0 to 1)
        /// Higher R^2 values mean the linear trend line is matching with data points really well
        /// Values close to 0 mean the linear trend line is not matching with the data points well
        /// </summary>
        /// <param name="xs">Data Point X Locations</param>
        /// <param name="ys">Data Point Y Values</param>
        /// <param name="pearsonCorrelation">How Linear the Points Are</param>
        public static void PearsonCorrelation(List<double> xs, List<double> ys, out double pearsonCorrelation)
        {
            pearsonCorrelation = 0;
            double sumSquareX = 0;
            double sumSquareY = 0;
            double sum_X = 0;
            double sum_Y = 0;
            double sum_XY = 0;

            // Only the first min(xs.Count, ys.Count) pairs are used; with zero pairs the divisions
            // below give NaN.
            int n = xs.Count < ys.Count ? xs.Count : ys.Count;

            for (int i = 0; i < n; ++i)
            {
                double x = xs[i];
                double y = ys[i];
                sum_X = sum_X + x;
                sumSquareX = sumSquareX + x * x;  
                sum_Y = sum_Y + y;
                sumSquareY = sumSquareY + y * y;
                sum_XY = sum_XY + x * y;
            }
            // Population standard deviations, divided by n, from the running sums as sqrt(mean of
            // squares - square of mean).
            double sigmaXY = Math.Sqrt(sumSquareX / n - sum_X * sum_X / n / n);
            double sigmaYY = Math.Sqrt(sumSquareY / n - sum_Y * sum_Y / n / n);
            // Population covariance: mean of the products minus the product of the means.
            double covarianceXY = sum_XY / n - sum_X * sum_Y / n / n;
            // The method returns r², not r, so the direction of the trend is lost. For example, xs
            // {1, 2, 3} and ys {2, 4, 6} give covariance 1.333 and deviations 0.816 and 1.633, so
            // r = 1 and r² = 1. A constant list has deviation 0, which makes this a division by
            // zero.
            pearsonCorrelation = covarianceXY / sigmaXY / sigmaYY;
            pearsonCorrelation = pearsonCorrelation * pearsonCorrelation;
        }

        /// <summary>
        /// Averages several lists element by element, taking the length from the first list. The
        /// group must hold at least one list, and every list must be at least as long as the first
        /// or indexing throws. Each term is divided by the list count before summing, so {1, 3} and
        /// {3, 5} give {2, 4}.
        /// </summary>
        public static void Average(List<List<double>> groupListDoubles, out List<double> averagedDoubles)
        {
            int total = groupListDoubles[0].Count;
            averagedDoubles = new List<double>(total);
            for (int i = 0; i < total; i++)
            {
                averagedDoubles.Add(0);
            }

            for (int i = 0; i < groupListDoubles[0].Count; i++)
            {
                foreach (List<double> listDoubles in groupListDoubles)
                {
                    averagedDoubles[i] += listDoubles[i]/groupListDoubles.Count;
                }
            }
        }

        /// <summary>
        /// Builds a new item whose intensities are the element-wise mean of the group's spectra and
        /// whose FirstWavenumber comes from the first spectrum. A null or empty group returns the
        /// item as constructed. Spectra of differing lengths return zero-filled intensities with
        /// FirstWavenumber not set.
        /// </summary>
        public static void AverageSpectrumGroup(SpectrumGroup spectrumGroup,
            out SpectrumItem averagedSpectrum)
        {
            // Created before the null check, so the out value is never null; the constructor
            // receives the group even when it is null.
            averagedSpectrum = new SpectrumItem(-1, spectrumGroup, 1);
            if (spectrumGroup == null || spectrumGroup.Spectra.Count <= 0)
                return;

            // Length comes from the first spectrum; the check below compares every spectrum
            // against it.
            int total = spectrumGroup.Spectra[0].Intensities.Count;
            averagedSpectrum.Intensities = new List<float>(total);
            for (int i = 0; i < total; i++)
            {
                averagedSpectrum.Intensities.Add(0);
            }

            foreach (SpectrumItem spectrumItem in spectrumGroup.Spectra)
            {
                // A spectrum of any other length ends the method here, leaving the zero-filled
                // list.
                if (spectrumItem.Intensities.Count != total)
                    return;
            }

            for (int i = 0; i < spectrumGroup.Spectra[0].Intensities.Count; i++)
            {
                foreach (SpectrumItem spectrumItem in spectrumGroup.Spectra)
                {
                    // Each value is divided by the count before being added, in float arithmetic;
                    // three spectra with 3, 6 and 9 contribute 1, 2 and 3 for a mean of 6.
                    averagedSpectrum.Intensities[i] += spectrumItem.Intensities[i]/
                                                       spectrumGroup.Spectra.Count;
                }
            }
            averagedSpectrum.FirstWavenumber = spectrumGroup.Spectra[0].FirstWavenumber;
        }

        /// <summary>
        /// The average is computed only for two or more items; one item, or none, yields an empty
        /// SpectrumItem. If any item's length differs from the first, it returns zero-filled
        /// intensities with FirstWavenumber left unset.
        /// </summary>
        public static SpectrumItem AverageSpectrumItems(List<SpectrumItem> spectrumItems)
        {
            // A new item with default contents; the returned value is never null.
            SpectrumItem result = new SpectrumItem();
            if (spectrumItems != null && spectrumItems.Count > 1)
            {
                int total = spectrumItems[0].Intensities.Count;
                result.Intensities = new List<float>(total);
                for (int i = 0; i < total; i++)
                {
                    result.Intensities.Add(0);
                }

                foreach (SpectrumItem spectrumItem in spectrumItems)
                {
                    if (spectrumItem.Intensities.Count != total)
                        return result;
                }

                for (int i = 0; i < spectrumItems[0].Intensities.Count; i++)
                {
                    foreach (SpectrumItem spectrumItem in spectrumItems)
                    {
                        // Dividing each term before summing keeps the running float sum near the
                        // final mean instead of growing to the full total.
                        result.Intensities[i] += spectrumItem.Intensities[i] / spectrumItems.Count;
                    }
                }
                result.FirstWavenumber = spectrumItems[0].FirstWavenumber;
            }

            return result;
        }

        /// <summary>
        ///     Calculates the Standard Deviation between values in a list
        /// </summary>
        /// <param name="listDoubles">List of Doubles</param>
        /// <param name="standardDeviation">Standard Deviation</param>
        public static void StandardDeviation(List<double> listDoubles,
            out double standardDeviation)
        {
            // An empty list makes Average throw InvalidOperationException, so callers must pass at
            // least one value.
            double average = listDoubles.Average();
            var squaredDifferencesFromAverage =
                listDoubles.Select(value => (value - average)*(value - average)).ToList();

            // Population deviation: the mean squared difference is divided by N, not N - 1. For
            // example, {2, 4, 4, 4, 5, 5, 7, 9} has mean 5 and deviation 2.
            standardDeviation = Math.Sqrt(squaredDifferencesFromAverage.Average());
        }

        /// <summary>
        /// Ratio of the largest value in the whole list to the population standard deviation of a
        /// window of it. Returns 0 when the window runs past the end, or when the ratio is negative
        /// or above 1000000.
        /// </summary>
        public static void SignalToNoise(List<double> values, int noiseStart, int noiseLength,
            out double snr)
        {
            if (noiseStart + noiseLength > values.Count)
            {
                snr = 0;
                return;
            }
            // Signal is the maximum of the entire list, noise window included.
            double signal = values.Max();
            double noise;
            // A negative noiseStart or noiseLength makes GetRange throw, and a noiseLength of 0
            // makes StandardDeviation throw on the empty window.
            var noiseList = values.GetRange(noiseStart, noiseLength);
            StandardDeviation(noiseList, out noise);
            snr = signal/noise;
            // A flat noise window has deviation 0, so a positive signal gives an infinite ratio,
            // which the upper bound resets to 0. For example, a maximum of 5000 with a noise
            // deviation of 25 gives 200.
            if (snr < 0 || snr > 1000000) snr = 0;
        }

        /// <summary>
        /// Estimates the slope at each point, using a forward difference at the first point and
        /// central differences inside. The last entry is left at 0, and fewer than 3 values return
        /// null. For example, {1, 4, 9, 16} gives {3, 4, 6, 0}.
        /// </summary>
        public static void DerivativeTwoPoint(List<double> intensities,
            out List<double> derivativeDoubles)
        {
            // dy/dx
            int count = intensities.Count;
            if (count < 3)
            {
                derivativeDoubles = null;
                return;
            }
            double[] derivatives = new double[count];
            // Forward difference, because the first point has no left neighbour.
            derivatives[0] = intensities[1] - intensities[0];
            for (int i = 1; i < count - 1; i++)
            {
                // Central difference over two steps, halved, so the slope is centred on point i.
                derivatives[i] = (intensities[i + 1] - intensities[i - 1])/2;
            }
            derivativeDoubles = derivatives.ToList();
        }

        /// <summary>
        /// Finds local maxima from sign changes of the central-difference slope. It returns the
        /// apex points, and for flat-topped peaks every point along the top, whose intensity
        /// exceeds intensityThreshold, sorted by X. X is firstXComponent plus the list index, and
        /// peakCentersList receives sub-point centres from a three-point parabola fit. At least
        /// three values are needed, since the slope list is null for fewer.
        /// </summary>
        public static List<Point> PeakFind(List<double> intensities,
            out List<double> peakCentersList, int firstXComponent = 0, int intensityThreshold = 0,
            int apexThreshold = 0)
        {
            // A zero apex threshold selects the default width of 10 positions for pairing the two
            // ends of a flat top.
            if (apexThreshold == 0)
            {
                apexThreshold = 10;
            }
            if (intensityThreshold == 0)
            {
                // A zero intensity threshold becomes the mean minus the minimum, truncated; {10,
                // 20, 30} gives 20 - 10 = 10. It is then compared with raw intensities, not with
                // heights above the minimum, and computing it needs a non-empty list.
                intensityThreshold = (int) (intensities.Average() - intensities.Min());
            }
            int count = intensities.Count;
            List<Point> allPointsCollection = new List<Point>(count);
            List<Point> arcs = new List<Point>();
            List<Point> peakMouths = new List<Point>();
            List<Point> tempPeaksNext = new List<Point>();
            List<Point> tempPeaksStart = new List<Point>();
            List<Point> tempValleyStart = new List<Point>();
            List<Point> tempValleyNext = new List<Point>();

            for (int i = 0; i < count; i++)
            {
                // X carries the caller's start position, so returned points are in the caller's
                // coordinates; a start of 0 makes X the list index.
                allPointsCollection.Add(new Point(firstXComponent + i, intensities[i]));
            }
            List<double> derivativeDoubles;
            DerivativeTwoPoint(intensities, out derivativeDoubles);
            peakCentersList = new List<double>();
            // Each step compares the slope at i with the slope at i - 1 and records transitions;
            // starting at 1 keeps i - 1 valid.
            for (int i = 1; i < count; i++)
            {
                //peak start
                if (derivativeDoubles[i] == 0 && derivativeDoubles[i - 1] > 0)
                {
                    // A rise ending in a zero slope marks the start of a flat top; these are
                    // paired with flat-top ends after the loop.
                    tempPeaksNext.Add(allPointsCollection[i]);
                }
                //peak end
                if (derivativeDoubles[i] > 0 && derivativeDoubles[i - 1] == 0)
                {
                    tempPeaksStart.Add(allPointsCollection[i]);
                }
                //valley start
                if (derivativeDoubles[i] == 0 && derivativeDoubles[i - 1] < 0)
                {
                    tempValleyNext.Add(allPointsCollection[i]);
                }
                //valley end
                if (derivativeDoubles[i] < 0 && derivativeDoubles[i - 1] == 0)
                {
                    // A zero slope turning into a fall marks the end of a flat top, to be paired
                    // with a start on its left after the loop.
                    tempValleyStart.Add(allPointsCollection[i]);
                }

                //peak mouths
                if (derivativeDoubles[i] > 0 && derivativeDoubles[i - 1] < 0)
                {
                    // A slope turning from falling to rising keeps the lowest of points i - 1, i
                    // and i + 1. The final slope entry is always 0, so neither this branch nor the
                    // apex branch fires at i = count - 1, which keeps the i + 1 reads in range.
                    Point biggerState;
                    if (i + 1 > count)
                    {
                        biggerState = allPointsCollection[i].Y < allPointsCollection[i - 1].Y
                            ? allPointsCollection[i]
                            : allPointsCollection[i - 1];
                    }
                    else
                    {
                        Point biggerDifference = allPointsCollection[i].Y < allPointsCollection[i - 1].Y
                            ? allPointsCollection[i]
                            : allPointsCollection[i - 1];
                        biggerState = biggerDifference.Y < allPointsCollection[i + 1].Y
                            ? biggerDifference
                            : allPointsCollection[i + 1];
                    }
                    peakMouths.Add(biggerState);
                }

                //Peak apexes
                if (derivativeDoubles[i] < 0 && derivativeDoubles[i - 1] > 0)
                {
                    // A slope turning from rising to falling marks an apex, taken as the higher of
                    // points i - 1 and i.
                    Point biggerState;
                    if (i + 1 > count)
                    {
                        biggerState = allPointsCollection[i].Y > allPointsCollection[i - 1].Y
                            ? allPointsCollection[i]
                            : allPointsCollection[i - 1];
                    }
                    else
                    {
                        biggerState = allPointsCollection[i].Y > allPointsCollection[i - 1].Y
                            ? allPointsCollection[i]
                            : allPointsCollection[i - 1];
                    }
                    // Every apex is stored here; the intensity threshold is applied only when the
                    // result list is built at the end.
                    arcs.Add(biggerState);
                    // The parabola fit is centred on point i even when point i - 1 was the higher
                    // one kept above.
                    if (allPointsCollection[i].Y > intensityThreshold)
                    {
                        // Vertex offset of the parabola through points i - 1, i and i + 1, as (y+
                        // - y-) / (4y0 - 2(y+ + y-)); values 8, 10 and 9 give 1 / 6, so the centre
                        // is X + 0.167.
                        double dy = allPointsCollection[i + 1].Y - allPointsCollection[i - 1].Y;
                        double ydd = 4*allPointsCollection[i].Y -
                                     2*(allPointsCollection[i + 1].Y + allPointsCollection[i - 1].Y);
                        double relativeX = dy/ydd;
                        double result = allPointsCollection[i].X;
                        // A flat triple gives a zero denominator (infinity or NaN), and a shallow
                        // one an offset of a whole point or more; in those cases the integer X is
                        // kept.
                        if (!Double.IsInfinity(relativeX) && !Double.IsNaN(relativeX)
                            && Math.Abs(relativeX) < 1)
                        {
                            result = relativeX + allPointsCollection[i].X;
                        }
                        // Centres at the first or last position, or outside the range, are
                        // dropped; the bounds are strict.
                        if (result > firstXComponent && result < intensities.Count + firstXComponent - 1)
                        {
                            peakCentersList.Add(result);
                        }
                    }
                }
            }

            // Each flat-top start is paired with any flat-top end to its right by less than
            // apexThreshold, both above the threshold. Every point from the start up to, but not
            // including, the end is treated as part of the peak.
            foreach (Point peak in tempPeaksNext)
            {
                for (int j = 0; j < tempValleyStart.Count; j++)
                {
                    if (peak.X < tempValleyStart[j].X
                        && Math.Abs(peak.X - tempValleyStart[j].X) < apexThreshold && peak.Y > intensityThreshold &&
                        tempValleyStart[j].Y > intensityThreshold)
                    {
                        double ymax = peak.Y;
                        // Loop indices convert back from X by subtracting firstXComponent.
                        for (int i = (int) peak.X - firstXComponent; i < (int) tempValleyStart[j].X - firstXComponent; i++)
                        {
                            ymax = Math.Max(ymax, allPointsCollection[i].Y);
                            // Every point of the flat top goes into the result, so a plateau
                            // yields several points rather than one.
                            arcs.Add(allPointsCollection[i]);
                            if (allPointsCollection[i].Y > intensityThreshold)
                            {
                                // The same parabola fit as for sharp apexes, applied at each
                                // plateau point above the threshold.
                                double dy = allPointsCollection[i + 1].Y -
                                            allPointsCollection[i - 1].Y;
                                double ydd = 4*allPointsCollection[i].Y -
                                             2*(allPointsCollection[i + 1].Y +
                                                allPointsCollection[i - 1].Y);
                                double relativeX = dy/ydd;
                                double result = allPointsCollection[i].X;
                                if (!Double.IsInfinity(relativeX) && !Double.IsNaN(relativeX)
                                    && Math.Abs(relativeX) < 1)
                                {
                                    result = relativeX + allPointsCollection[i].X;
                                }
                                if (result > firstXComponent && result < intensities.Count + firstXComponent - 1)
                                {
                                    peakCentersList.Add(result);
                                }
                            }
                        }

                        // The matched end is removed from the list so that a later start cannot
                        // pair with it.
                        tempValleyStart.RemoveAt(j);
                    }
                }
            }
            double minHeight = arcs[0].X;
            // Only points strictly above the threshold are returned, so a point exactly at it is
            // dropped.
            var result1 = arcs.Where(peak => peak.Y > intensityThreshold).ToList();
            // Sorting by X merges the flat-top points appended after the loop into position order,
            // which callers rely on for tie-breaking.
            result1 = result1.OrderBy(p => p.X).ToList();
            return result1;
        }

        #endregion

        #region Gauss

        /// <summary>
        ///     Boxcar smoothing where the influence of neighbouring points decays with distance
        /// </summary>
        /// <param name="input">Input value to be smoothed</param>
        /// <param name="range">No. of data points to use for smoothing</param>
        /// <param name="decay">
        ///     Proportional loss of influence as proximity of influencing decreases (0 - 1)
        /// </param>
        /// <returns>Smoothed data set</returns>
        public static List<double> BoxcarDecaySmooth(List<double> input, int range, double decay)
        {
            // Works on an array copy; the input list is not changed.
            double[] inputs = input.ToArray();
            var smoothedData = new double[inputs.Length];
            var coefficients = new double[] { };
            try
            {
                // Weights are decay^0, decay^1, …, decay^range, applied symmetrically. Range 2
                // with decay 0.5 gives 1, 0.5, 0.25 and a total weight of 1 + 2·0.5 + 2·0.25 =
                // 2.5.
                Coefficients(range, decay, out coefficients);
                double total = 0;
                for (int i = -range; i <= range; i++)
                    total += coefficients[Math.Abs(i)];

                // Only points with a full window on both sides are smoothed here, that is indices
                // range through length - range - 1.
                for (int i = range; i < smoothedData.Length - range; i++)
                {
                    double localSum = 0;
                    for (int j = -range; j <= range; j++)
                        localSum += inputs[i + j]*coefficients[Math.Abs(j)];
                    // Dividing by the total weight leaves a constant signal unchanged.
                    smoothedData[i] = localSum/total;
                }

                // then handle isolated special cases . . .
                double aggregateLeft = 0;
                double aggregateRight = 0;
                int startStart = range;
                int endStart = smoothedData.Length - range - 1;

                // The edge slope is the mean of the slopes from the first (or last) smoothed point
                // to each of the next range points. With range 2 and values 10, 11, 12 the terms
                // are -1 and -2 / 2 = -1, so the slope is -1 and the two edge points become 9 and
                // 8.
                for (int i = 1; i <= range; i++)
                {
                    aggregateLeft += (smoothedData[startStart] - smoothedData[startStart + i])/i;
                    aggregateRight += (smoothedData[endStart] - smoothedData[endStart - i])/i;
                }
                double slopeStart = aggregateLeft/range;
                double slopeEnd = aggregateRight/range;
                for (int i = 1; i <= range; i++)
                {
                    // Edge points continue that line outward, replacing the zeros the smoothing
                    // pass left there.
                    smoothedData[startStart - i] = smoothedData[startStart] + slopeStart*i;
                    smoothedData[endStart + i] = smoothedData[endStart] + slopeEnd*i;
                }
            }
            catch (Exception e)
            {
                // Input shorter than 2·range + 1 ends up here. The error is logged, and the partly
                // filled array, still as long as the input, is returned.
                SystemLogger.Exception(_logger, "BoxcarDecaySmooth", e);
            }
            return smoothedData.ToList();
        }

        /// <summary>
        /// The weight at each distance 0..range is decay raised to that distance. Math.Pow(0, 0) is
        /// 1, so a decay of 0 keeps only the centre point and leaves interior values unchanged.
        /// </summary>
        private static void Coefficients(int range, double decay, out double[] coefficients)
        {
            coefficients = new double[range + 1];
            for (int i = 0; i <= range; i++)
                coefficients[i] = Math.Pow(decay, i);            
        }

        #endregion
        #region ssrm

        /// <summary>
        /// Evaluates a fixed fifth-degree polynomial at each integer from 400 to 2300, giving 1901
        /// float values in order.
        /// </summary>
        public static void Isrm(out List<float> isrm)
        {
            isrm = new List<float>(1901);
            for (int i = 400; i < 2301; i++)
            {
                // Computed in double precision and narrowed to float per value.
                isrm.Add((float) (0.0971937
                                  + 0.000228325*i
                                  + -5.86762E-08*Math.Pow(i, 2)
                                  + 2.16023E-10*Math.Pow(i, 3)
                                  + -9.77171E-14*Math.Pow(i, 4)
                                  + 1.15596E-17*Math.Pow(i, 5)));
            }
        }

        /// <summary>
        /// Asks the user for spectrum files. Only if every chosen name has an extension does it go
        /// on to build the Isrm curve and the ssrm table, then combine them point by point with
        /// each spectrum in spectra.
        /// </summary>
        public static void MultiCorrection()
        {
            var spectra = new List<List<float>>();
            List<string> fileNames = null;
            // The filter accepts .txt, .lib and .rmn files, and Multiselect lets several be chosen
            // at once.
            var openFileDialog = new OpenFileDialog
            {
                Filter = @"Spectrum Files (*.txt;*.lib;*.rmn)|*.txt;*.lib;*.rmn",
                Title = @"Load Spectra",
                Multiselect = true
            };
            // ShowDialog returns a nullable bool; only an explicit true counts, so cancelling or
            // closing leaves fileNames null.
            if (openFileDialog.ShowDialog() == true)
            {
                fileNames = openFileDialog.FileNames.ToList();
            }
            if (fileNames == null) return;
            foreach (string fileName in fileNames)
            {
                // An empty name, or a name without an extension, ends the whole method, not just
                // the handling of that file.
                if (string.IsNullOrEmpty(fileName)) return;
                string ext = System.IO.Path.GetExtension(fileName);
                if (string.IsNullOrEmpty(ext)) return;
            }
            List<float> isrm;
            Isrm(out isrm);
            // Fixed table used point by point with Isrm below; index i here pairs with index i of
            // the Isrm curve and of each spectrum.
            List<float> ssrm = new List<float>()
            {
                5701,
                5214,
                4811,
                4563,
                4314,
                4066,
                3834,
                3674,
                3514,
                3355,
                3196,
                3096,
                2995,
                2894,
                2794,
                2724,
                2659,
                2593,
                2528,
                2466,
                2406,
                2345,
                2284,
                2239,
                2205,
                2171,
                2137,
                2105,
                2075,
                2046,
                2016,
                1985,
                1949,
                1914,
                1878,
                1845,
                1822,
                1800,
                1777,
                1755,
                1732,
                1709,
                1686,
                1663,
                1646,
                1629,
                1612,
                1595,
                1571,
                1545,
                1519,
                1494,
                1475,
                1458,
                1442,
                1426,
                1410,
                1394,
                1378,
                1362,
                1350,
                1344,
                1337,
                1331,
                1317,
                1291,
                1266,
                1240,
                1218,
                1206,
                1194,
                1182,
                1173,
                1177,
                1181,
                1184,
                1185,
                1166,
                1146,
                1126,
                1106,
                1105,
                1104,
                1103,
                1102,
                1087,
                1072,
                1057,
                1042,
                1041,
                1041,
                1042,
                1042,
                1033,
                1022,
                1011,
                999,
                989,
                980,
                971,
                961,
                948,
                932,
                917,
                901,
                893,
                889,
                885,
                881,
                879,
                878,
                878,
                877,
                875,
                872,
                870,
                867,
                862,
                854,
                846,
                838,
                830,
                822,
                813,
                804,
                804,
                813,
                822,
                831,
                833,
                824,
                816,
                808,
                805,
                812,
                818,
                825,
                825,
                815,
                805,
                795,
                788,
                788,
                787,
                787,
                783,
                772,
                762,
                752,
                743,
                735,
                728,
                720,
                714,
                711,
                708,
                704,
                703,
                705,
                707,
                709,
                705,
                693,
                680,
                667,
                661,
                665,
                669,
                672,
                673,
                669,
                666,
                662,
                660,
                660,
                660,
                660,
                658,
                655,
                653,
                650,
                649,
                649,
                649,
                649,
                651,
                654,
                657,
                660,
                658,
                652,
                646,
                640,
                642,
                648,
                653,
                659,
                654,
                645,
                636,
                628,
                631,
                638,
                645,
                651,
                651,
                649,
                647,
                645,
                647,
                651,
                654,
                657,
                658,
                660,
                661,
                661,
                660,
                658,
                657,
                655,
                648,
                641,
                635,
                631,
                641,
                650,
                659,
                666,
                667,
                668,
                670,
                669,
                665,
                661,
                657,
                651,
                642,
                633,
                624,
                622,
                625,
                628,
                631,
                636,
                643,
                650,
                657,
                663,
                669,
                674,
                680,
                680,
                679,
                678,
                677,
                673,
                669,
                665,
                663,
                671,
                678,
                686,
                690,
                683,
                677,
                671,
                669,
                674,
                678,
                683,
                682,
                677,
                672,
                667,
                670,
                677,
                683,
                690,
                681,
                670,
                659,
                649,
                652,
                656,
                660,
                662,
                660,
                659,
                657,
                653,
                647,
                641,
                635,
                637,
                647,
                657,
                666,
                666,
                662,
                658,
                653,
                653,
                654,
                655,
                656,
                663,
                669,
                676,
                683,
                690,
                697,
                704,
                710,
                715,
                720,
                725,
                742,
                766,
                790,
                814,
                824,
                829,
                835,
                840,
                878,
                917,
                955,
                996,
                1048,
                1099,
                1151,
                1208,
                1275,
                1341,
                1408,
                1490,
                1582,
                1674,
                1766,
                1855,
                1943,
                2031,
                2117,
                2168,
                2219,
                2270,
                2309,
                2318,
                2326,
                2335,
                2323,
                2291,
                2260,
                2228,
                2159,
                2079,
                1998,
                1917,
                1833,
                1748,
                1664,
                1585,
                1527,
                1469,
                1410,
                1352,
                1293,
                1234,
                1175,
                1128,
                1086,
                1044,
                1002,
                986,
                970,
                954,
                941,
                935,
                928,
                922,
                914,
                905,
                896,
                887,
                884,
                884,
                884,
                886,
                933,
                980,
                1028,
                1074,
                1120,
                1166,
                1212,
                1240,
                1257,
                1274,
                1291,
                1283,
                1272,
                1261,
                1246,
                1213,
                1179,
                1146,
                1100,
                1042,
                984,
                925,
                886,
                851,
                816,
                783,
                767,
                751,
                734,
                722,
                715,
                708,
                702,
                701,
                702,
                704,
                705,
                701,
                697,
                693,
                692,
                698,
                703,
                709,
                714,
                720,
                725,
                730,
                726,
                722,
                718,
                715,
                714,
                713,
                712,
                719,
                729,
                740,
                750,
                763,
                776,
                788,
                795,
                789,
                784,
                778,
                781,
                789,
                796,
                803,
                813,
                823,
                833,
                843,
                854,
                864,
                875,
                885,
                895,
                906,
                917,
                932,
                947,
                963,
                972,
                976,
                979,
                983,
                999,
                1017,
                1035,
                1056,
                1084,
                1112,
                1140,
                1168,
                1196,
                1224,
                1251,
                1290,
                1328,
                1366,
                1426,
                1516,
                1606,
                1696,
                1803,
                1913,
                2023,
                2151,
                2348,
                2546,
                2743,
                3060,
                3451,
                3843,
                4250,
                5389,
                6528,
                7668,
                9549,
                12406,
                15263,
                18120,
                21379,
                24712,
                28044,
                30990,
                32870,
                34749,
                36629,
                37126,
                37002,
                36878,
                36565,
                34836,
                33107,
                31379,
                29032,
                26180,
                23327,
                20475,
                17803,
                15135,
                12466,
                10276,
                8731,
                7186,
                5641,
                4884,
                4244,
                3605,
                3085,
                2820,
                2556,
                2291,
                2143,
                2030,
                1916,
                1815,
                1753,
                1691,
                1630,
                1579,
                1534,
                1489,
                1446,
                1416,
                1385,
                1355,
                1336,
                1325,
                1314,
                1301,
                1279,
                1257,
                1235,
                1214,
                1194,
                1174,
                1154,
                1152,
                1149,
                1147,
                1137,
                1120,
                1104,
                1087,
                1078,
                1068,
                1058,
                1051,
                1047,
                1042,
                1037,
                1027,
                1017,
                1007,
                998,
                990,
                983,
                976,
                987,
                999,
                1011,
                1022,
                1032,
                1042,
                1051,
                1049,
                1046,
                1044,
                1047,
                1055,
                1063,
                1071,
                1076,
                1081,
                1086,
                1083,
                1076,
                1070,
                1064,
                1067,
                1071,
                1074,
                1071,
                1065,
                1058,
                1057,
                1081,
                1105,
                1129,
                1148,
                1164,
                1181,
                1198,
                1219,
                1240,
                1261,
                1285,
                1310,
                1336,
                1355,
                1363,
                1371,
                1380,
                1380,
                1379,
                1379,
                1376,
                1371,
                1366,
                1361,
                1353,
                1344,
                1336,
                1326,
                1316,
                1306,
                1294,
                1278,
                1262,
                1246,
                1223,
                1197,
                1171,
                1150,
                1137,
                1124,
                1111,
                1114,
                1117,
                1121,
                1112,
                1091,
                1070,
                1049,
                1028,
                1008,
                987,
                984,
                990,
                996,
                998,
                994,
                989,
                985,
                972,
                958,
                944,
                935,
                931,
                926,
                922,
                916,
                910,
                904,
                904,
                906,
                907,
                906,
                898,
                890,
                883,
                881,
                880,
                879,
                876,
                873,
                869,
                866,
                865,
                863,
                862,
                861,
                860,
                860,
                857,
                851,
                845,
                839,
                834,
                830,
                826,
                830,
                837,
                844,
                845,
                838,
                831,
                826,
                840,
                855,
                870,
                864,
                850,
                837,
                829,
                831,
                833,
                834,
                827,
                820,
                813,
                816,
                823,
                829,
                831,
                826,
                820,
                815,
                822,
                829,
                837,
                833,
                825,
                817,
                810,
                806,
                801,
                797,
                804,
                811,
                818,
                824,
                830,
                836,
                843,
                852,
                860,
                867,
                862,
                857,
                852,
                850,
                849,
                848,
                847,
                847,
                846,
                842,
                830,
                818,
                806,
                818,
                830,
                842,
                840,
                833,
                826,
                824,
                829,
                834,
                837,
                827,
                817,
                807,
                816,
                828,
                840,
                841,
                835,
                829,
                828,
                835,
                842,
                849,
                851,
                853,
                855,
                858,
                861,
                863,
                870,
                878,
                887,
                892,
                890,
                889,
                888,
                897,
                905,
                913,
                913,
                911,
                909,
                910,
                912,
                915,
                919,
                926,
                933,
                940,
                942,
                943,
                945,
                946,
                947,
                948,
                955,
                964,
                973,
                978,
                976,
                974,
                977,
                995,
                1013,
                1031,
                1027,
                1023,
                1018,
                1032,
                1050,
                1067,
                1081,
                1091,
                1101,
                1108,
                1109,
                1110,
                1111,
                1115,
                1119,
                1122,
                1130,
                1138,
                1146,
                1162,
                1181,
                1200,
                1216,
                1231,
                1246,
                1265,
                1289,
                1314,
                1335,
                1345,
                1354,
                1364,
                1371,
                1378,
                1385,
                1388,
                1391,
                1394,
                1404,
                1418,
                1431,
                1444,
                1455,
                1467,
                1479,
                1489,
                1500,
                1514,
                1538,
                1563,
                1588,
                1607,
                1626,
                1645,
                1648,
                1650,
                1652,
                1680,
                1718,
                1755,
                1781,
                1799,
                1817,
                1834,
                1851,
                1868,
                1884,
                1899,
                1914,
                1931,
                1954,
                1976,
                2000,
                2032,
                2065,
                2098,
                2116,
                2134,
                2151,
                2180,
                2212,
                2245,
                2276,
                2307,
                2338,
                2370,
                2403,
                2436,
                2461,
                2476,
                2490,
                2517,
                2570,
                2622,
                2671,
                2702,
                2733,
                2765,
                2808,
                2851,
                2894,
                2942,
                2990,
                3037,
                3094,
                3152,
                3211,
                3267,
                3324,
                3380,
                3438,
                3497,
                3557,
                3642,
                3744,
                3845,
                3975,
                4128,
                4282,
                4463,
                4676,
                4890,
                5146,
                5475,
                5803,
                6169,
                6624,
                7080,
                7563,
                8145,
                8726,
                9315,
                9941,
                10568,
                11182,
                11659,
                12137,
                12607,
                12710,
                12813,
                12917,
                12743,
                12559,
                12375,
                11980,
                11562,
                11145,
                10616,
                10069,
                9522,
                9053,
                8602,
                8152,
                7793,
                7462,
                7131,
                6940,
                6803,
                6666,
                6555,
                6456,
                6357,
                6294,
                6253,
                6211,
                6188,
                6179,
                6169,
                6169,
                6176,
                6182,
                6193,
                6206,
                6219,
                6225,
                6224,
                6224,
                6219,
                6210,
                6202,
                6201,
                6209,
                6217,
                6214,
                6200,
                6187,
                6184,
                6195,
                6205,
                6205,
                6194,
                6182,
                6195,
                6235,
                6274,
                6301,
                6314,
                6328,
                6341,
                6355,
                6369,
                6414,
                6491,
                6568,
                6620,
                6647,
                6674,
                6686,
                6683,
                6681,
                6674,
                6665,
                6655,
                6618,
                6559,
                6501,
                6443,
                6386,
                6329,
                6247,
                6148,
                6048,
                5948,
                5847,
                5745,
                5635,
                5521,
                5406,
                5296,
                5188,
                5080,
                4972,
                4864,
                4757,
                4684,
                4622,
                4559,
                4479,
                4395,
                4311,
                4243,
                4177,
                4112,
                4052,
                3993,
                3933,
                3885,
                3837,
                3789,
                3766,
                3742,
                3715,
                3654,
                3593,
                3540,
                3523,
                3506,
                3485,
                3448,
                3411,
                3376,
                3347,
                3317,
                3293,
                3277,
                3261,
                3238,
                3206,
                3175,
                3151,
                3134,
                3117,
                3095,
                3071,
                3046,
                3024,
                3002,
                2981,
                2954,
                2925,
                2897,
                2882,
                2868,
                2854,
                2843,
                2832,
                2819,
                2797,
                2775,
                2755,
                2743,
                2732,
                2718,
                2700,
                2682,
                2665,
                2649,
                2634,
                2610,
                2579,
                2547,
                2525,
                2506,
                2488,
                2468,
                2449,
                2429,
                2423,
                2419,
                2414,
                2382,
                2350,
                2323,
                2323,
                2324,
                2320,
                2303,
                2286,
                2264,
                2235,
                2207,
                2178,
                2150,
                2122,
                2110,
                2106,
                2101,
                2074,
                2042,
                2009,
                2002,
                1995,
                1986,
                1967,
                1948,
                1928,
                1909,
                1890,
                1873,
                1859,
                1844,
                1831,
                1818,
                1806,
                1794,
                1783,
                1772,
                1757,
                1743,
                1729,
                1717,
                1705,
                1694,
                1683,
                1672,
                1659,
                1644,
                1629,
                1617,
                1605,
                1593,
                1585,
                1579,
                1572,
                1575,
                1578,
                1577,
                1555,
                1532,
                1512,
                1495,
                1478,
                1470,
                1468,
                1467,
                1463,
                1459,
                1455,
                1428,
                1400,
                1374,
                1373,
                1371,
                1369,
                1366,
                1364,
                1358,
                1350,
                1342,
                1338,
                1335,
                1333,
                1329,
                1326,
                1323,
                1326,
                1329,
                1328,
                1322,
                1316,
                1303,
                1285,
                1267,
                1274,
                1287,
                1299,
                1285,
                1271,
                1261,
                1261,
                1260,
                1260,
                1261,
                1262,
                1259,
                1254,
                1250,
                1246,
                1243,
                1237,
                1222,
                1208,
                1203,
                1210,
                1217,
                1211,
                1199,
                1187,
                1190,
                1194,
                1195,
                1190,
                1185,
                1179,
                1171,
                1164,
                1169,
                1179,
                1189,
                1179,
                1169,
                1162,
                1165,
                1167,
                1165,
                1159,
                1153,
                1144,
                1135,
                1126,
                1137,
                1149,
                1155,
                1151,
                1147,
                1145,
                1143,
                1142,
                1129,
                1114,
                1101,
                1099,
                1098,
                1097,
                1100,
                1102,
                1103,
                1103,
                1102,
                1096,
                1090,
                1085,
                1081,
                1077,
                1073,
                1068,
                1064,
                1062,
                1060,
                1057,
                1050,
                1043,
                1038,
                1034,
                1031,
                1027,
                1023,
                1020,
                1020,
                1020,
                1022,
                1026,
                1031,
                1029,
                1026,
                1022,
                1015,
                1008,
                1006,
                1009,
                1012,
                1002,
                988,
                975,
                985,
                995,
                994,
                976,
                959,
                965,
                979,
                991,
                988,
                985,
                985,
                993,
                1000,
                994,
                984,
                975,
                970,
                964,
                961,
                959,
                958,
                969,
                984,
                996,
                994,
                992,
                985,
                972,
                959,
                958,
                960,
                963,
                968,
                974,
                973,
                966,
                960,
                959,
                958,
                957,
                957,
                957,
                953,
                948,
                942,
                942,
                941,
                945,
                957,
                969,
                962,
                949,
                941,
                953,
                966,
                967,
                958,
                950,
                952,
                954,
                955,
                955,
                955,
                956,
                958,
                960,
                955,
                949,
                950,
                957,
                964,
                968,
                971,
                973,
                972,
                972,
                980,
                992,
                1003,
                1008,
                1013,
                1025,
                1043,
                1060,
                1070,
                1079,
                1079,
                1062,
                1044,
                1043,
                1048,
                1051,
                1045,
                1040,
                1029,
                1014,
                1000,
                979,
                957,
                944,
                940,
                937,
                941,
                946,
                943,
                921,
                899,
                893,
                893,
                892,
                887,
                881,
                867,
                847,
                828,
                843,
                858,
                864,
                861,
                859,
                864,
                870,
                867,
                850,
                833,
                821,
                811,
                804,
                806,
                807,
                806,
                803,
                800,
                796,
                791,
                797,
                808,
                816,
                805,
                795,
                792,
                795,
                796,
                776,
                756,
                752,
                762,
                772,
                761,
                749,
                742,
                739,
                737,
                746,
                756,
                764,
                770,
                775,
                768,
                760,
                756,
                756,
                756,
                766,
                777,
                777,
                761,
                745,
                732,
                720,
                717,
                728,
                739,
                737,
                734,
                728,
                720,
                711,
                715,
                720,
                722,
                717,
                712,
                708,
                703,
                702,
                705,
                708,
                708,
                708,
                708,
                708,
                708,
                697,
                686,
                679,
                679,
                679,
                686,
                694,
                693,
                685,
                677,
                675,
                673,
                670,
                668,
                666,
                668,
                670,
                663,
                650,
                640,
                645,
                649,
                656,
                663,
                667,
                661,
                654,
                644,
                634,
                626,
                623,
                621,
                626,
                633,
                638,
                640,
                641,
                628,
                614,
                612,
                620,
                627,
                617,
                607,
                603,
                603,
                602,
                601,
                600,
                593,
                584,
                579,
                586,
                592,
                588,
                583,
                577,
                570,
                563,
                558,
                553,
                556,
                565,
                572,
                572,
                571,
                565,
                558,
                548,
                535,
                522,
                525,
                529,
                531,
                528,
                527,
                536,
                545,
                551,
                555,
                555,
                538,
                521,
                513,
                507,
                506,
                512,
                519,
                524,
                529,
                525,
                516,
                508,
                506,
                504,
                503,
                503,
                504,
                508,
                511,
                504,
                496,
                492,
                490,
                490,
                495,
                501,
                497,
                491,
                483,
                471,
                460,
                465,
                471,
                483,
                497,
                505,
                500,
                496,
                493,
                490,
                484,
                476,
                468,
                463,
                458,
                456,
                454,
                456,
                460,
                465,
                470,
                474,
                477,
                480,
                481,
                478,
                475,
                474,
                473,
                469,
                463,
                460,
                463,
                466,
                462,
                458,
                451,
                442,
                438,
                451,
                464,
                458,
                450,
                441,
                431,
                424,
                433,
                441,
                438,
                432,
                427,
                422,
                418,
                414,
                411,
                416,
                423,
                425,
                421,
                418,
                414,
                411,
                410,
                410,
                410,
                411,
                411,
                407,
                403,
                410,
                418,
                418,
                413,
                409,
                410,
                411,
                417,
                423,
                419,
                409,
                400,
                393,
                386,
                397,
                409,
                411,
                406,
                400,
                389,
                379,
                386,
                393,
                404,
                415,
                419,
                412,
                406,
                409,
                413,
                407,
                399,
                393,
                390,
                388,
                397,
                405,
                408,
                411,
                407,
                397,
                393,
                396,
                399,
                404,
                408,
                408,
                407,
                408,
                412,
                414,
                412,
                411,
                420,
                431,
                439,
                446,
                451,
                452,
                454,
                455,
                457,
                462,
                468,
                472,
                475,
                484,
                510,
                535,
                524,
                513,
                530,
                556,
                578,
                593,
                609,
                628,
                648,
                663,
                677,
                703,
                734,
                765,
                795,
                825,
                851,
                876,
                903,
                929,
                944,
                952,
                962,
                975,
                988,
                995,
                1002,
                1012,
                1023,
                1032,
                1040,
                1049,
                1061,
                1076,
                1105,
                1135,
                1180,
                1227,
                1277,
                1329,
                1397,
                1486,
                1579,
                1686,
                1792,
                1945,
                2098,
                2272,
                2453,
                2705,
                3022,
                3355,
                3728,
                4115,
                4681,
                5248,
                5954,
                6686,
                7483,
                8320,
                9238,
                10279,
                11325,
                12398,
                13470,
                14418,
                15361,
                16151,
                16887,
                17341,
                17536,
                17554,
                17175,
                16759,
                15987,
                15215,
                14189,
                13129,
                12024,
                10897,
                9772,
                8650,
                7570,
                6611,
                5665,
                4941,
                4216,
                3781,
                3396,
                3105,
                2864,
                2654,
                2481,
                2326,
                2224,
                2123,
                2064,
                2004,
                1996,
                1996,
                1985,
                1968,
                1965,
                1980,
                1995,
                2011,
                2028,
                2051,
                2075,
                2091,
                2105,
                2079,
                2037,
                2004,
                1980,
                1934
            };
            // For each spectrum, Isrm is divided by the spectrum and the quotient multiplied by
            // ssrm, index by index. Each spectrum needs at least as many points as Isrm (1901),
            // and ssrm at least as many as the quotient list.
            foreach (var spectrum in spectra)
            {
                List<float> result = isrm.Select((t, i) => t/spectrum[i]).ToList();
                var result2 = new List<float>();
                for (int i = 0; i < result.Count; i++)
                {
                    result2.Add(ssrm[i]*result[i]);
                }
                List<float> result3;
                // Copies the products into a new float list.
                Convert(result2, out result3);
            }
        }
        #endregion

        #region Acetonitrile

        /// <summary>
        /// Returns the last value in peakLocations that lies strictly inside (peakToFind -
        /// regionWidth / 2, peakToFind + regionWidth / 2), or 0 when none does. With 1000 and width
        /// 10, 995.5 is accepted but 995 and 1005 are not.
        /// </summary>
        public static void RegionalPeakFind(double peakToFind, List<double> peakLocations,
            out double peakFound, double regionWidth = 10)
        {
            peakFound = 0;
            foreach (var centerPoint in peakLocations)
            {
                if (centerPoint < peakToFind + (regionWidth/2) && centerPoint > peakToFind - (regionWidth/2))
                {
                    peakFound = centerPoint;
                }
            }
        }

        /// <summary>
        /// As with the double version, the last matching point wins. When nothing matches the
        /// result is (0, 0).
        /// </summary>
        public static void RegionalPeakFind(double peakToFind, List<Point> peakLocations,
            out Point peakFound, double regionWidth = 10)
        {
            peakFound = new Point();
            foreach (Point point in peakLocations)
            {
                // The bounds are strict, as in the double version. A genuine peak at (0, 0) cannot
                // be told apart from no match, and PeakAvgAndStdOfSpectrumGroup treats both as no
                // match.
                if (point.X < peakToFind + (regionWidth/2) && point.X > peakToFind - (regionWidth/2))
                {
                    peakFound = point;
                }
            }
        }

        /// <summary>
        /// Generates a continuum by scaling it between endpoints and
        /// calculating a linear best-fit line
        /// </summary>
        /// <param name="intensities">Original input absorbances</param>
        /// <param name="mapArray">Continuum map - locations to calculate for</param>
        /// <param name="firstMinValue">Starting baseline</param>
        /// <param name="lastMinValue">Ending baseline</param>
        /// <returns></returns>
        private static List<int> GenerateTbb(List<int> intensities, List<int> mapArray, int firstMinValue, int lastMinValue)
        {
            int n = 0;
            int count = intensities.Count;
            var continuum = new List<int>(count);
            float y = 0;
            int i = 0;
            int location = 0;
            // Walks from anchor to anchor. Each pass finds the next index flagged 1 in mapArray,
            // draws a line from the previous anchor to it, and appends one value per index up to
            // and including that anchor. The last entry of mapArray must be flagged, as Baseline
            // does, or the search runs past the end.
            while (i < (count - 1))
            {
                /* If this is one of the points being used for the linear fit,
                   use the original data point.  Otherwise, interpolate.   */
                while (mapArray[location] == 0)
                {
                    // Skips unflagged indices, so location ends on the next anchor.
                    location++;
                }

                int lastX = n; //previous
                // The first segment starts from firstMinValue at index 0; later segments start
                // from the previous anchor's value.
                float lastY = i == 0 ? firstMinValue : y; //previous
                n = location; //x
                // The anchor's own intensity becomes the end value of the line.
                y = i == count - 1 ? lastMinValue : intensities[location];

                // Float division. With anchors at 0 (value 10) and 4 (value 50), the slope is (50
                // - 10) / 4 = 10, so indices 1, 2 and 3 get 20, 30 and 40 and index 4 keeps its
                // own 50.
                float slope = (y - lastY) / (n - lastX);
                // When the first anchor sits at index 0 the span is zero, so the slope is set to 0;
                // that point is flagged and never interpolated.
                if (i == 0 && n == lastX) slope = 0;
                // Flagged indices keep their original value, and the rest get the line's value
                // truncated to int.
                while (i <= location)
                {
                    if(mapArray[i] == 1)
                    {
                        continuum.Add(intensities[i]);
                    }
                    else
                    {
                        continuum.Add((int)(lastY + slope * (i - lastX)));
                    }
                    i++;
                }
                // Moves past the anchor just used so that the next search starts after it.
                location++;
            }
            return continuum;
        }

        /// <summary>
        ///     Acetonitrile Baseline Comparison
        /// </summary>
        /// <param name="intensities">Intensities</param>
        /// <param name="maskWidth">Continuum width where there is no slope</param>
        /// <param name="deltaX">Step interval</param>
        /// <param name="slopeThreshold">
        ///     Any slope that approaches or exceeds this limit will be ignored
        /// </param>
        public static List<int> Baseline(List<int> intensities,
            int maskWidth = 115, int deltaX = 5, int slopeThreshold = 26)
        {
            int i = 0;
            int deltaY = 1;
            int minX = 0;
            int minValue = 0;
            float lastValue = 0;
            int firstMinValue = 0;
            int count = intensities.Count;
            // mapArray marks anchor indices with 1; GenerateTbb draws straight lines between them
            // to form the continuum that is then subtracted.
            var mapArray = new List<int>(count);

            for (i = 0; i < count; i++)
            {
                mapArray.Add(0);
            }

            i = 0; // Starting point of window
            // Windows start at i and span maskWidth points. The loop needs more than maskWidth
            // points to run at all, and the last window start is count - maskWidth - 1.
            while (i < intensities.Count-maskWidth)
            {
                // Find minimum in the mask width
                minValue = 1000000;
                // Strict < keeps the earliest minimum within the window.
                for (int j = 0; j < maskWidth; j++)
                {
                    if (intensities[i + j] < minValue)
                    {
                        minValue = intensities[i + j];
                        minX = i + j;
                    }
                }

                // Calculate slope between last min value in the mask width and this min value
                var slope = i == 1 ? 0 : Math.Abs(lastValue - intensities[minX])/deltaY;

                // If the slope is greater than the threshold, this minimum (and 
                // THIS LENGTH) is bad for calculating the continuum.  Try again by
                // stepping one more into the mask, or backing down by smaller intervals
                if (slope > slopeThreshold)
                {
                    // The slope compares this window's minimum with the last anchored value,
                    // divided by the current step, and is forced to 0 only when the window starts
                    // at index 1. If the step was larger than 1, the method backs up one step and
                    // retries one position at a time: with deltaX 5, a failure at i = 20 moves
                    // back to 15, and the increment below resumes at 16.
                    if (deltaY > 1)
                    {
                        i -= deltaY;
                        // The back-up never returns to index 0, so the first-window handling below
                        // happens only once.
                        if (i < 1) i = 1;
                        deltaY = 1;
                    }
                    else
                    {
                        // Mask this value as part of the continuum
                        mapArray[minX] = 1;
                        // At a step of 1, a steep minimum is still anchored, so a real rise or
                        // fall is followed one position at a time.
                        lastValue = intensities[minX];
                    }
                }
                else // The slope is not too high, we're OK calculating the continuum for this length mask
                {
                    // Mask the last min value as part of the continuum if this value isn't already masked
                    if (mapArray[minX] != 1)
                    {
                        // An index that is already anchored keeps its flag and leaves lastValue
                        // unchanged.
                        mapArray[minX] = 1;
                        lastValue = intensities[minX];
                    }
                    // next set is the next set of data points
                    deltaY = deltaX; 
                }
                // Step to the next set of data points in the mask width if we're at the end, or the defined interval otherwise
                if (i == 0)
                {
                    // firstMinValue is the minimum of the first window only, since i is never 0
                    // again; GenerateTbb uses it as the start value of the first line.
                    firstMinValue = minValue;
                }
                i += deltaY;
            }

            // Minimum of the last window examined, passed on to GenerateTbb.
            int lastMinValue = minValue;

            // Mask the last value as part of the continuum
            mapArray[count - 1] = 1;

            // The continuum comes from the anchors, the first-window minimum and the final flagged
            // index.
            List<int> result = GenerateTbb(intensities, mapArray, firstMinValue, lastMinValue);
            minValue = 1000000;
            for (i = 0; i < count; i++)
            {
                // Subtracts the continuum in place, so the caller's list is modified and is also
                // the list returned.
                intensities[i] -= (int) result[i];
                if (intensities[i] < minValue)
                {
                    minValue = intensities[i];
                }
            }


            // Adds the absolute value of the smallest residual to every point. When that residual
            // is negative, the lowest point becomes 0: {-5, 0, 10} becomes {0, 5, 15}. A positive
            // smallest residual is added as well, raising the whole series.
            minValue = Math.Abs(minValue);
            for (i = 0; i < count; i++)
            {
                intensities[i] += minValue;
            }
            return intensities;
        }

        /// <summary>
        /// Makes a List of Double out of Floats
        /// Looks for peaks from the List of Double
        /// </summary>
        /// <param name="intensities">List of Float Intensities</param>
        /// <param name="peakCentersList">List of Doubles</param>
        /// <param name="firstXComponent">First conversion</param>
        /// <param name="intensityThreshold">How much intensity signifies a point of interest</param>
        /// <param name="apexThreshold">Used to find where peaks diminish</param>
        /// <returns></returns>
        public static List<Point> PeakFind(List<float> intensities, out List<double> peakCentersList,
            int firstXComponent, int intensityThreshold, int apexThreshold)
        {
            // Widens to double and delegates. Unlike the double overload, every parameter must be
            // passed, though 0 still selects the defaults inside.
            var intensitiesAsDoubles = intensities.Select(intensity => (double) intensity).ToList();
            return PeakFind(intensitiesAsDoubles, out peakCentersList, firstXComponent,
                intensityThreshold, apexThreshold);
        }
        
        /// <summary>
        /// For each expected location, in order, appends every centre strictly within regionWidth /
        /// 2 of it. The result can hold more or fewer entries than peakLocations, and a centre
        /// inside two overlapping windows is appended twice. regionWidth is halved in double
        /// arithmetic, so 5 gives ±2.5.
        /// </summary>
        public static void RegionalPeakFind(List<double> peakLocations, List<double> peakCentersList,
            out List<double> peaksFound, int regionWidth = 10)
        {
            peaksFound = new List<double>(peakLocations.Count);
            foreach (double location in peakLocations)
            {
                foreach (double point in peakCentersList)
                {
                    if(point < location + (regionWidth/2d) && point > location - (regionWidth/2d))
                    {
                        peaksFound.Add(point);
                    }
                }
            }
        }

        /// <summary>
        /// Point version of the list search. Matches are grouped by location in peakLocations order
        /// and copied into new Point values. The list carries no window index, so a caller that
        /// needs one match per window can only check the total count.
        /// </summary>
        public static void RegionalPeakFind(List<double> peakLocations, List<Point> peakPointsInput, out List<Point> peakPointsFound, int regionWidth = 10)
        {
            peakPointsFound = new List<Point>(peakLocations.Count);
            foreach (double location in peakLocations)
            {
                foreach (Point point in peakPointsInput)
                {
                    if (point.X < location + (regionWidth / 2d)
                        && point.X > location - (regionWidth / 2d))
                    {
                        Point found = new Point()
                                      {
                                          Y = point.Y,
                                          X = point.X
                                      };
                        peakPointsFound.Add(found);
                    }
                }
            }
        }

        #endregion
        #region Device QC

        /// <summary>
        /// For each spectrum, this takes the peak nearest peakWavenumber, using a window of plus or
        /// minus 5, an intensity threshold of 1000 and an apex threshold of 15. It then averages
        /// the heights and positions. The std outputs are mean absolute deviations, not standard
        /// deviations. A spectrum with no match is skipped.
        /// </summary>
        public static void PeakAvgAndStdOfSpectrumGroup(SpectrumGroup spectrumGroup,
            double peakWavenumber, out double avgWavenumber, out double stdWavenumber, out double avgIntensity,
            out double stdIntensity)
        {
            List<double> peakIntensities = new List<double>();
            List<double> wavenumberCenters = new List<double>();
            foreach (SpectrumItem spectrumItem in spectrumGroup.Spectra)
            {
                List<double> centerPoints;
                List<double> intensities =
                    spectrumItem.Intensities.Select(intensity => (double) intensity).ToList();
                // FirstWavenumber as the start position puts matched X values in the same units as
                // peakWavenumber.
                List<Point> peakPoints = PeakFind(intensities, out centerPoints,
                    spectrumItem.FirstWavenumber, 1000, 15);
                Point foundPoint;
                RegionalPeakFind(peakWavenumber, peakPoints, out foundPoint);
                // No match comes back as the default (0, 0) point, which is how this check detects
                // it.
                if (foundPoint == new Point()) continue;
                peakIntensities.Add(foundPoint.Y);
                wavenumberCenters.Add(foundPoint.X);
            }
            // DefaultIfEmpty makes the average 0 when no spectrum matched, instead of Average
            // throwing on an empty list.
            avgIntensity = peakIntensities.DefaultIfEmpty().Average();
            double avgIntensityValue = avgIntensity;
            // For example, heights 90 and 110 give an average of 100 and (10 + 10) / 2 = 10. With
            // no matches the sum runs over nothing and gives 0, so the count of 0 is never divided
            // by.
            stdIntensity = peakIntensities.Sum(i => Math.Abs(i - avgIntensityValue)/peakIntensities.Count);

            avgWavenumber = wavenumberCenters.DefaultIfEmpty().Average();
            double avgWavenumberValue = avgWavenumber;
            // Both deviations divide by peakIntensities.Count. That equals the number of
            // positions, since one of each is added per matched spectrum.
            stdWavenumber = wavenumberCenters.Sum(i => Math.Abs(i - avgWavenumberValue)/peakIntensities.Count);
        }

        /// Peak Wavenumbers   peak locations
        /// spectrumGroup      list of items measured
        public static void DeviceQc(SpectrumGroup spectrumGroup,
            List<double> peakWavenumbers, List<double> peaks)
        {
            // Stops silently, with no report, when there are no positions or no spectra, or when
            // the label list and the position list differ in length.
            if (peakWavenumbers.Count < 1 || spectrumGroup.Count < 1)
            {
                //failed due to missing data
                return;
            }

            if (peakWavenumbers.Count != peaks.Count)
            {
                return;
            }

            var avgWavenumbers = new List<double>();
            var stdWavenumbers = new List<double>();
            var avgIntensities = new List<double>();
            var stdIntensities = new List<double>();
            // One set of statistics per requested position, stored at the same index as its label
            // in peaks.
            foreach (double peakLoc in peakWavenumbers)
            {
                double avgWavenumber;
                double stdWavenumber;
                double avgIntensity;
                double stdIntensity;
                PeakAvgAndStdOfSpectrumGroup(spectrumGroup, peakLoc, out avgWavenumber, out stdWavenumber,
                    out avgIntensity, out stdIntensity);
                avgWavenumbers.Add(avgWavenumber);
                stdWavenumbers.Add(stdWavenumber);
                avgIntensities.Add(avgIntensity);
                stdIntensities.Add(stdIntensity);
            }

            var recordHandler = new RecordHandler();
            // The first spectrum's serial number goes to RecordHandler before the report is built;
            // the save path is read from RecordHandler.LastSaveFilePath only after this call.
            recordHandler.TextFileDialog(new ERR(false), spectrumGroup.Spectra[0].SerialNum);

            var sb = new StringBuilder();
            // Report lines are joined with CRLF, and each begins with the break, so the text
            // starts with an empty line.
            sb.Append("\r\nSerial#: " + spectrumGroup.Spectra[0].SerialNum);
            sb.Append("\r\nStart DateTime: " + spectrumGroup.Spectra[0].AcquireDateTime);
            // Start and end times come from the first and last spectra in group order, not from
            // the earliest and latest times.
            sb.Append("\r\nEnd DateTime: " + spectrumGroup.Spectra[spectrumGroup.Count - 1].AcquireDateTime);
            sb.Append("\r\nSample Count: " + spectrumGroup.Count);
            for (int i = 0; i < peakWavenumbers.Count; i++)
            {
                // peaks supplies the printed label and peakWavenumbers the position that was
                // searched; the two lists pair by index.
                sb.Append("\r\nPeak: " + peaks[i]);
                sb.Append("\r\n\tAverage Pixel: " + avgWavenumbers[i]);
                sb.Append("\r\n\tStandard Deviation of Pixels: " + stdWavenumbers[i]);
                sb.Append("\r\n\tAverage Peak Intensity: " + avgIntensities[i]);
                sb.Append("\r\n\tStandard Deviation of Peak Intensity: " + stdIntensities[i]);
            }
            recordHandler.TextFileSave(RecordHandler.LastSaveFilePath, sb.ToString());
        }

        #endregion
    }
}
