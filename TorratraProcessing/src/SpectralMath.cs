/*
 * Holds static numeric routines for spectra: a fixed fifth-degree polynomial table, a trial boxcar
 * smoother with decaying weights, and baseline removal based on rolling window minima. The main
 * baseline path runs CalculateBaselinePoints to pick anchor points, LinearInterpolator to give one
 * baseline value per sample, ConvertToListFloat to drop the indices, and SubtractWithOffset to
 * subtract the baseline and lift the result by a fixed offset. AlanBaseline and AlanInterpolator
 * are array-based versions of the same two steps; BaselineSpectrumItemTest runs them, and
 * BaselineComparison checks their results against the list-based pair. The only state is the
 * constant logger category; the entry points catch exceptions, log them through SystemLogger and
 * return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.DataTypes;
using System.Windows;
using Torratra.Common;

namespace Torratra.Processing
{
    /// <summary>
    /// This is a mingled collection of math functions.
    /// </summary>
    public static class SpectralMath
    {
        /// <summary>
        /// Category name passed to SystemLogger.Exception by every catch block in this class, so
        /// logged failures from these routines share one source label.
        /// </summary>
        private const string Logger = "Torratra.Processing.SpectralMath";

        /// <summary>
        /// Returns the smaller of the two ints
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [Obsolete]
        public static int GetMinimum(int a, int b)
        {
            // When a equals b the false branch returns b, which holds the same value, so ties need
            // no special case.
            return (a < b) ? a : b;
        }

        /// <summary>
        /// This is a port of the equivalent function from the notebook. It does not use any extra library objects.
        /// </summary>
        /// <returns></returns>
        public static List<double> Isrm()
        {
            // The capacity matches the number of loop iterations below (400 through 2300 inclusive
            // is 1901 values), so the list never has to grow.
            var listToReturn = new List<double>(1901);
            // The upper bound 2301 is exclusive, so the last value is taken at 2300. Index k of
            // the result holds the polynomial at 400 + k, and callers must map positions back by
            // adding 400.
            for (int wavelength = 400; wavelength < 2301; wavelength++)
            {
                // Each integer is promoted to double for Math.Pow, and the six terms from constant
                // to fifth power are summed in one expression. No input is read, so every call
                // returns a fresh list with identical contents.
                listToReturn.Add(0.0971937 + 0.000228325 * wavelength + (-5.86762E-8) * Math.Pow(wavelength, 2) + (2.16023E-10) * Math.Pow(wavelength, 3) + (-9.77171E-14) * Math.Pow(wavelength, 4) + (1.15596E-17) * Math.Pow(wavelength, 5));
            }
            return listToReturn;
        }

        [Obsolete("This is still a test function")]
        public static void BoxCarSmooth()
        {
            // Builds a fixed series of 1901 sample values, one Add per value, as input for a trial
            // run of the smoother below.
            var data = new List<double>();
            data.Add(7076);
            data.Add(7105);
            data.Add(7131);
            data.Add(7157);
            data.Add(7184);
            data.Add(7212);
            data.Add(7243);
            data.Add(7273);
            data.Add(7302);
            data.Add(7330);
            data.Add(7357);
            data.Add(7385);
            data.Add(7413);
            data.Add(7442);
            data.Add(7470);
            data.Add(7499);
            data.Add(7528);
            data.Add(7557);
            data.Add(7587);
            data.Add(7616);
            data.Add(7644);
            data.Add(7671);
            data.Add(7697);
            data.Add(7722);
            data.Add(7748);
            data.Add(7773);
            data.Add(7800);
            data.Add(7829);
            data.Add(7858);
            data.Add(7889);
            data.Add(7920);
            data.Add(7947);
            data.Add(7975);
            data.Add(8000);
            data.Add(8023);
            data.Add(8048);
            data.Add(8073);
            data.Add(8099);
            data.Add(8127);
            data.Add(8153);
            data.Add(8180);
            data.Add(8206);
            data.Add(8230);
            data.Add(8253);
            data.Add(8277);
            data.Add(8302);
            data.Add(8328);
            data.Add(8353);
            data.Add(8379);
            data.Add(8404);
            data.Add(8427);
            data.Add(8451);
            data.Add(8474);
            data.Add(8498);
            data.Add(8520);
            data.Add(8541);
            data.Add(8563);
            data.Add(8587);
            data.Add(8615);
            data.Add(8643);
            data.Add(8670);
            data.Add(8695);
            data.Add(8716);
            data.Add(8738);
            data.Add(8759);
            data.Add(8782);
            data.Add(8805);
            data.Add(8828);
            data.Add(8849);
            data.Add(8870);
            data.Add(8890);
            data.Add(8909);
            data.Add(8930);
            data.Add(8951);
            data.Add(8975);
            data.Add(9002);
            data.Add(9030);
            data.Add(9056);
            data.Add(9082);
            data.Add(9105);
            data.Add(9127);
            data.Add(9150);
            data.Add(9172);
            data.Add(9192);
            data.Add(9211);
            data.Add(9229);
            data.Add(9246);
            data.Add(9266);
            data.Add(9288);
            data.Add(9310);
            data.Add(9331);
            data.Add(9350);
            data.Add(9367);
            data.Add(9384);
            data.Add(9401);
            data.Add(9420);
            data.Add(9439);
            data.Add(9460);
            data.Add(9481);
            data.Add(9497);
            data.Add(9511);
            data.Add(9523);
            data.Add(9534);
            data.Add(9549);
            data.Add(9564);
            data.Add(9578);
            data.Add(9593);
            data.Add(9607);
            data.Add(9623);
            data.Add(9639);
            data.Add(9654);
            data.Add(9671);
            data.Add(9687);
            data.Add(9705);
            data.Add(9724);
            data.Add(9741);
            data.Add(9758);
            data.Add(9774);
            data.Add(9789);
            data.Add(9807);
            data.Add(9825);
            data.Add(9845);
            data.Add(9865);
            data.Add(9883);
            data.Add(9902);
            data.Add(9919);
            data.Add(9935);
            data.Add(9951);
            data.Add(9966);
            data.Add(9982);
            data.Add(10000);
            data.Add(10018);
            data.Add(10038);
            data.Add(10057);
            data.Add(10076);
            data.Add(10094);
            data.Add(10111);
            data.Add(10128);
            data.Add(10144);
            data.Add(10159);
            data.Add(10175);
            data.Add(10193);
            data.Add(10212);
            data.Add(10232);
            data.Add(10251);
            data.Add(10266);
            data.Add(10280);
            data.Add(10290);
            data.Add(10302);
            data.Add(10316);
            data.Add(10335);
            data.Add(10357);
            data.Add(10378);
            data.Add(10399);
            data.Add(10418);
            data.Add(10436);
            data.Add(10454);
            data.Add(10473);
            data.Add(10490);
            data.Add(10508);
            data.Add(10524);
            data.Add(10541);
            data.Add(10558);
            data.Add(10576);
            data.Add(10595);
            data.Add(10613);
            data.Add(10631);
            data.Add(10647);
            data.Add(10664);
            data.Add(10680);
            data.Add(10697);
            data.Add(10716);
            data.Add(10735);
            data.Add(10755);
            data.Add(10775);
            data.Add(10795);
            data.Add(10813);
            data.Add(10830);
            data.Add(10847);
            data.Add(10862);
            data.Add(10881);
            data.Add(10900);
            data.Add(10918);
            data.Add(10937);
            data.Add(10953);
            data.Add(10970);
            data.Add(10988);
            data.Add(11004);
            data.Add(11021);
            data.Add(11037);
            data.Add(11054);
            data.Add(11072);
            data.Add(11090);
            data.Add(11108);
            data.Add(11125);
            data.Add(11143);
            data.Add(11161);
            data.Add(11179);
            data.Add(11198);
            data.Add(11216);
            data.Add(11232);
            data.Add(11247);
            data.Add(11262);
            data.Add(11279);
            data.Add(11297);
            data.Add(11317);
            data.Add(11336);
            data.Add(11355);
            data.Add(11373);
            data.Add(11388);
            data.Add(11403);
            data.Add(11416);
            data.Add(11432);
            data.Add(11450);
            data.Add(11469);
            data.Add(11489);
            data.Add(11509);
            data.Add(11528);
            data.Add(11545);
            data.Add(11563);
            data.Add(11581);
            data.Add(11601);
            data.Add(11621);
            data.Add(11642);
            data.Add(11657);
            data.Add(11671);
            data.Add(11685);
            data.Add(11698);
            data.Add(11716);
            data.Add(11736);
            data.Add(11757);
            data.Add(11777);
            data.Add(11795);
            data.Add(11810);
            data.Add(11826);
            data.Add(11843);
            data.Add(11862);
            data.Add(11883);
            data.Add(11903);
            data.Add(11920);
            data.Add(11935);
            data.Add(11948);
            data.Add(11961);
            data.Add(11978);
            data.Add(11997);
            data.Add(12017);
            data.Add(12041);
            data.Add(12065);
            data.Add(12089);
            data.Add(12112);
            data.Add(12134);
            data.Add(12155);
            data.Add(12177);
            data.Add(12197);
            data.Add(12217);
            data.Add(12235);
            data.Add(12254);
            data.Add(12271);
            data.Add(12289);
            data.Add(12308);
            data.Add(12325);
            data.Add(12343);
            data.Add(12363);
            data.Add(12384);
            data.Add(12407);
            data.Add(12430);
            data.Add(12448);
            data.Add(12465);
            data.Add(12483);
            data.Add(12502);
            data.Add(12526);
            data.Add(12550);
            data.Add(12570);
            data.Add(12591);
            data.Add(12610);
            data.Add(12629);
            data.Add(12648);
            data.Add(12667);
            data.Add(12688);
            data.Add(12709);
            data.Add(12733);
            data.Add(12759);
            data.Add(12785);
            data.Add(12809);
            data.Add(12830);
            data.Add(12850);
            data.Add(12869);
            data.Add(12890);
            data.Add(12914);
            data.Add(12938);
            data.Add(12962);
            data.Add(12979);
            data.Add(12997);
            data.Add(13015);
            data.Add(13035);
            data.Add(13061);
            data.Add(13086);
            data.Add(13112);
            data.Add(13137);
            data.Add(13159);
            data.Add(13176);
            data.Add(13189);
            data.Add(13204);
            data.Add(13221);
            data.Add(13243);
            data.Add(13269);
            data.Add(13292);
            data.Add(13317);
            data.Add(13340);
            data.Add(13363);
            data.Add(13386);
            data.Add(13404);
            data.Add(13422);
            data.Add(13441);
            data.Add(13459);
            data.Add(13480);
            data.Add(13499);
            data.Add(13519);
            data.Add(13540);
            data.Add(13561);
            data.Add(13583);
            data.Add(13603);
            data.Add(13625);
            data.Add(13648);
            data.Add(13669);
            data.Add(13688);
            data.Add(13705);
            data.Add(13721);
            data.Add(13741);
            data.Add(13761);
            data.Add(13783);
            data.Add(13804);
            data.Add(13824);
            data.Add(13845);
            data.Add(13868);
            data.Add(13890);
            data.Add(13911);
            data.Add(13929);
            data.Add(13946);
            data.Add(13966);
            data.Add(13991);
            data.Add(14016);
            data.Add(14039);
            data.Add(14062);
            data.Add(14083);
            data.Add(14106);
            data.Add(14129);
            data.Add(14154);
            data.Add(14177);
            data.Add(14196);
            data.Add(14215);
            data.Add(14230);
            data.Add(14249);
            data.Add(14271);
            data.Add(14296);
            data.Add(14325);
            data.Add(14352);
            data.Add(14376);
            data.Add(14395);
            data.Add(14411);
            data.Add(14427);
            data.Add(14444);
            data.Add(14465);
            data.Add(14489);
            data.Add(14514);
            data.Add(14537);
            data.Add(14557);
            data.Add(14576);
            data.Add(14596);
            data.Add(14620);
            data.Add(14645);
            data.Add(14667);
            data.Add(14687);
            data.Add(14703);
            data.Add(14718);
            data.Add(14733);
            data.Add(14750);
            data.Add(14769);
            data.Add(14791);
            data.Add(14814);
            data.Add(14838);
            data.Add(14861);
            data.Add(14881);
            data.Add(14899);
            data.Add(14917);
            data.Add(14938);
            data.Add(14960);
            data.Add(14984);
            data.Add(15004);
            data.Add(15023);
            data.Add(15037);
            data.Add(15053);
            data.Add(15072);
            data.Add(15093);
            data.Add(15118);
            data.Add(15139);
            data.Add(15161);
            data.Add(15183);
            data.Add(15207);
            data.Add(15231);
            data.Add(15253);
            data.Add(15272);
            data.Add(15289);
            data.Add(15306);
            data.Add(15327);
            data.Add(15350);
            data.Add(15375);
            data.Add(15398);
            data.Add(15419);
            data.Add(15439);
            data.Add(15457);
            data.Add(15478);
            data.Add(15497);
            data.Add(15519);
            data.Add(15541);
            data.Add(15560);
            data.Add(15580);
            data.Add(15595);
            data.Add(15613);
            data.Add(15635);
            data.Add(15661);
            data.Add(15687);
            data.Add(15711);
            data.Add(15729);
            data.Add(15747);
            data.Add(15765);
            data.Add(15787);
            data.Add(15813);
            data.Add(15837);
            data.Add(15857);
            data.Add(15875);
            data.Add(15892);
            data.Add(15911);
            data.Add(15933);
            data.Add(15956);
            data.Add(15979);
            data.Add(15998);
            data.Add(16018);
            data.Add(16041);
            data.Add(16065);
            data.Add(16092);
            data.Add(16117);
            data.Add(16138);
            data.Add(16157);
            data.Add(16174);
            data.Add(16193);
            data.Add(16217);
            data.Add(16241);
            data.Add(16266);
            data.Add(16288);
            data.Add(16307);
            data.Add(16326);
            data.Add(16344);
            data.Add(16364);
            data.Add(16387);
            data.Add(16410);
            data.Add(16434);
            data.Add(16460);
            data.Add(16488);
            data.Add(16514);
            data.Add(16535);
            data.Add(16550);
            data.Add(16565);
            data.Add(16581);
            data.Add(16602);
            data.Add(16626);
            data.Add(16649);
            data.Add(16672);
            data.Add(16695);
            data.Add(16717);
            data.Add(16738);
            data.Add(16760);
            data.Add(16781);
            data.Add(16805);
            data.Add(16828);
            data.Add(16852);
            data.Add(16877);
            data.Add(16900);
            data.Add(16924);
            data.Add(16949);
            data.Add(16974);
            data.Add(16998);
            data.Add(17017);
            data.Add(17036);
            data.Add(17055);
            data.Add(17077);
            data.Add(17100);
            data.Add(17122);
            data.Add(17143);
            data.Add(17163);
            data.Add(17187);
            data.Add(17213);
            data.Add(17237);
            data.Add(17260);
            data.Add(17280);
            data.Add(17299);
            data.Add(17322);
            data.Add(17344);
            data.Add(17368);
            data.Add(17389);
            data.Add(17410);
            data.Add(17430);
            data.Add(17452);
            data.Add(17473);
            data.Add(17497);
            data.Add(17521);
            data.Add(17544);
            data.Add(17563);
            data.Add(17582);
            data.Add(17597);
            data.Add(17614);
            data.Add(17636);
            data.Add(17660);
            data.Add(17687);
            data.Add(17713);
            data.Add(17739);
            data.Add(17763);
            data.Add(17784);
            data.Add(17804);
            data.Add(17824);
            data.Add(17845);
            data.Add(17869);
            data.Add(17893);
            data.Add(17915);
            data.Add(17936);
            data.Add(17958);
            data.Add(17981);
            data.Add(18006);
            data.Add(18027);
            data.Add(18046);
            data.Add(18064);
            data.Add(18081);
            data.Add(18102);
            data.Add(18123);
            data.Add(18147);
            data.Add(18170);
            data.Add(18192);
            data.Add(18214);
            data.Add(18232);
            data.Add(18252);
            data.Add(18273);
            data.Add(18295);
            data.Add(18319);
            data.Add(18344);
            data.Add(18365);
            data.Add(18387);
            data.Add(18409);
            data.Add(18432);
            data.Add(18456);
            data.Add(18479);
            data.Add(18502);
            data.Add(18522);
            data.Add(18542);
            data.Add(18565);
            data.Add(18588);
            data.Add(18615);
            data.Add(18636);
            data.Add(18657);
            data.Add(18677);
            data.Add(18694);
            data.Add(18714);
            data.Add(18733);
            data.Add(18757);
            data.Add(18783);
            data.Add(18811);
            data.Add(18838);
            data.Add(18863);
            data.Add(18887);
            data.Add(18909);
            data.Add(18931);
            data.Add(18955);
            data.Add(18981);
            data.Add(19009);
            data.Add(19037);
            data.Add(19058);
            data.Add(19076);
            data.Add(19095);
            data.Add(19117);
            data.Add(19142);
            data.Add(19168);
            data.Add(19190);
            data.Add(19210);
            data.Add(19232);
            data.Add(19256);
            data.Add(19279);
            data.Add(19299);
            data.Add(19317);
            data.Add(19338);
            data.Add(19366);
            data.Add(19393);
            data.Add(19417);
            data.Add(19435);
            data.Add(19450);
            data.Add(19465);
            data.Add(19481);
            data.Add(19502);
            data.Add(19524);
            data.Add(19552);
            data.Add(19579);
            data.Add(19602);
            data.Add(19621);
            data.Add(19637);
            data.Add(19655);
            data.Add(19676);
            data.Add(19702);
            data.Add(19730);
            data.Add(19756);
            data.Add(19777);
            data.Add(19794);
            data.Add(19811);
            data.Add(19830);
            data.Add(19853);
            data.Add(19878);
            data.Add(19905);
            data.Add(19928);
            data.Add(19949);
            data.Add(19967);
            data.Add(19988);
            data.Add(20011);
            data.Add(20036);
            data.Add(20063);
            data.Add(20085);
            data.Add(20102);
            data.Add(20119);
            data.Add(20135);
            data.Add(20155);
            data.Add(20175);
            data.Add(20197);
            data.Add(20217);
            data.Add(20237);
            data.Add(20258);
            data.Add(20279);
            data.Add(20301);
            data.Add(20323);
            data.Add(20342);
            data.Add(20360);
            data.Add(20373);
            data.Add(20390);
            data.Add(20411);
            data.Add(20434);
            data.Add(20456);
            data.Add(20476);
            data.Add(20499);
            data.Add(20523);
            data.Add(20548);
            data.Add(20574);
            data.Add(20598);
            data.Add(20620);
            data.Add(20641);
            data.Add(20659);
            data.Add(20678);
            data.Add(20697);
            data.Add(20720);
            data.Add(20743);
            data.Add(20767);
            data.Add(20792);
            data.Add(20813);
            data.Add(20833);
            data.Add(20855);
            data.Add(20876);
            data.Add(20901);
            data.Add(20920);
            data.Add(20939);
            data.Add(20954);
            data.Add(20972);
            data.Add(20996);
            data.Add(21022);
            data.Add(21050);
            data.Add(21073);
            data.Add(21094);
            data.Add(21113);
            data.Add(21136);
            data.Add(21160);
            data.Add(21186);
            data.Add(21209);
            data.Add(21231);
            data.Add(21250);
            data.Add(21267);
            data.Add(21285);
            data.Add(21301);
            data.Add(21323);
            data.Add(21344);
            data.Add(21369);
            data.Add(21396);
            data.Add(21422);
            data.Add(21449);
            data.Add(21475);
            data.Add(21499);
            data.Add(21523);
            data.Add(21544);
            data.Add(21565);
            data.Add(21578);
            data.Add(21592);
            data.Add(21607);
            data.Add(21627);
            data.Add(21654);
            data.Add(21681);
            data.Add(21709);
            data.Add(21737);
            data.Add(21761);
            data.Add(21787);
            data.Add(21814);
            data.Add(21842);
            data.Add(21865);
            data.Add(21882);
            data.Add(21899);
            data.Add(21919);
            data.Add(21950);
            data.Add(21982);
            data.Add(22011);
            data.Add(22029);
            data.Add(22044);
            data.Add(22058);
            data.Add(22080);
            data.Add(22110);
            data.Add(22144);
            data.Add(22178);
            data.Add(22207);
            data.Add(22233);
            data.Add(22257);
            data.Add(22277);
            data.Add(22294);
            data.Add(22312);
            data.Add(22335);
            data.Add(22363);
            data.Add(22395);
            data.Add(22426);
            data.Add(22450);
            data.Add(22472);
            data.Add(22493);
            data.Add(22512);
            data.Add(22532);
            data.Add(22555);
            data.Add(22581);
            data.Add(22610);
            data.Add(22639);
            data.Add(22666);
            data.Add(22691);
            data.Add(22714);
            data.Add(22737);
            data.Add(22761);
            data.Add(22782);
            data.Add(22804);
            data.Add(22825);
            data.Add(22847);
            data.Add(22870);
            data.Add(22889);
            data.Add(22905);
            data.Add(22922);
            data.Add(22943);
            data.Add(22967);
            data.Add(22988);
            data.Add(23008);
            data.Add(23028);
            data.Add(23049);
            data.Add(23071);
            data.Add(23094);
            data.Add(23112);
            data.Add(23134);
            data.Add(23154);
            data.Add(23178);
            data.Add(23200);
            data.Add(23223);
            data.Add(23245);
            data.Add(23265);
            data.Add(23285);
            data.Add(23309);
            data.Add(23336);
            data.Add(23360);
            data.Add(23380);
            data.Add(23396);
            data.Add(23415);
            data.Add(23433);
            data.Add(23454);
            data.Add(23474);
            data.Add(23496);
            data.Add(23524);
            data.Add(23553);
            data.Add(23582);
            data.Add(23601);
            data.Add(23615);
            data.Add(23628);
            data.Add(23641);
            data.Add(23657);
            data.Add(23674);
            data.Add(23691);
            data.Add(23709);
            data.Add(23729);
            data.Add(23749);
            data.Add(23768);
            data.Add(23783);
            data.Add(23795);
            data.Add(23816);
            data.Add(23841);
            data.Add(23868);
            data.Add(23885);
            data.Add(23895);
            data.Add(23904);
            data.Add(23919);
            data.Add(23940);
            data.Add(23961);
            data.Add(23982);
            data.Add(23999);
            data.Add(24014);
            data.Add(24032);
            data.Add(24053);
            data.Add(24080);
            data.Add(24106);
            data.Add(24127);
            data.Add(24137);
            data.Add(24146);
            data.Add(24158);
            data.Add(24180);
            data.Add(24207);
            data.Add(24234);
            data.Add(24255);
            data.Add(24272);
            data.Add(24289);
            data.Add(24308);
            data.Add(24328);
            data.Add(24347);
            data.Add(24365);
            data.Add(24383);
            data.Add(24402);
            data.Add(24416);
            data.Add(24427);
            data.Add(24437);
            data.Add(24452);
            data.Add(24475);
            data.Add(24500);
            data.Add(24523);
            data.Add(24543);
            data.Add(24558);
            data.Add(24576);
            data.Add(24595);
            data.Add(24615);
            data.Add(24634);
            data.Add(24651);
            data.Add(24668);
            data.Add(24684);
            data.Add(24708);
            data.Add(24735);
            data.Add(24762);
            data.Add(24785);
            data.Add(24801);
            data.Add(24817);
            data.Add(24835);
            data.Add(24856);
            data.Add(24878);
            data.Add(24901);
            data.Add(24922);
            data.Add(24944);
            data.Add(24965);
            data.Add(24988);
            data.Add(25011);
            data.Add(25035);
            data.Add(25053);
            data.Add(25060);
            data.Add(25068);
            data.Add(25082);
            data.Add(25111);
            data.Add(25142);
            data.Add(25167);
            data.Add(25186);
            data.Add(25203);
            data.Add(25222);
            data.Add(25245);
            data.Add(25269);
            data.Add(25291);
            data.Add(25308);
            data.Add(25321);
            data.Add(25335);
            data.Add(25359);
            data.Add(25390);
            data.Add(25420);
            data.Add(25447);
            data.Add(25466);
            data.Add(25484);
            data.Add(25499);
            data.Add(25521);
            data.Add(25541);
            data.Add(25562);
            data.Add(25584);
            data.Add(25603);
            data.Add(25625);
            data.Add(25645);
            data.Add(25672);
            data.Add(25698);
            data.Add(25725);
            data.Add(25749);
            data.Add(25773);
            data.Add(25796);
            data.Add(25812);
            data.Add(25830);
            data.Add(25846);
            data.Add(25860);
            data.Add(25874);
            data.Add(25889);
            data.Add(25912);
            data.Add(25935);
            data.Add(25955);
            data.Add(25966);
            data.Add(25975);
            data.Add(25986);
            data.Add(26000);
            data.Add(26017);
            data.Add(26031);
            data.Add(26052);
            data.Add(26077);
            data.Add(26106);
            data.Add(26129);
            data.Add(26145);
            data.Add(26157);
            data.Add(26171);
            data.Add(26192);
            data.Add(26214);
            data.Add(26236);
            data.Add(26257);
            data.Add(26278);
            data.Add(26302);
            data.Add(26327);
            data.Add(26349);
            data.Add(26366);
            data.Add(26385);
            data.Add(26404);
            data.Add(26423);
            data.Add(26440);
            data.Add(26458);
            data.Add(26473);
            data.Add(26484);
            data.Add(26491);
            data.Add(26504);
            data.Add(26518);
            data.Add(26536);
            data.Add(26549);
            data.Add(26564);
            data.Add(26579);
            data.Add(26598);
            data.Add(26615);
            data.Add(26630);
            data.Add(26642);
            data.Add(26652);
            data.Add(26667);
            data.Add(26682);
            data.Add(26695);
            data.Add(26702);
            data.Add(26713);
            data.Add(26725);
            data.Add(26749);
            data.Add(26769);
            data.Add(26793);
            data.Add(26808);
            data.Add(26826);
            data.Add(26839);
            data.Add(26855);
            data.Add(26870);
            data.Add(26885);
            data.Add(26895);
            data.Add(26901);
            data.Add(26913);
            data.Add(26928);
            data.Add(26949);
            data.Add(26964);
            data.Add(26978);
            data.Add(26986);
            data.Add(26998);
            data.Add(27014);
            data.Add(27032);
            data.Add(27048);
            data.Add(27060);
            data.Add(27075);
            data.Add(27089);
            data.Add(27101);
            data.Add(27107);
            data.Add(27118);
            data.Add(27129);
            data.Add(27144);
            data.Add(27153);
            data.Add(27160);
            data.Add(27159);
            data.Add(27163);
            data.Add(27167);
            data.Add(27190);
            data.Add(27214);
            data.Add(27239);
            data.Add(27251);
            data.Add(27262);
            data.Add(27273);
            data.Add(27283);
            data.Add(27291);
            data.Add(27301);
            data.Add(27313);
            data.Add(27327);
            data.Add(27341);
            data.Add(27356);
            data.Add(27369);
            data.Add(27381);
            data.Add(27395);
            data.Add(27413);
            data.Add(27434);
            data.Add(27444);
            data.Add(27451);
            data.Add(27456);
            data.Add(27468);
            data.Add(27480);
            data.Add(27490);
            data.Add(27496);
            data.Add(27500);
            data.Add(27500);
            data.Add(27499);
            data.Add(27497);
            data.Add(27497);
            data.Add(27503);
            data.Add(27515);
            data.Add(27531);
            data.Add(27551);
            data.Add(27575);
            data.Add(27595);
            data.Add(27606);
            data.Add(27608);
            data.Add(27610);
            data.Add(27618);
            data.Add(27629);
            data.Add(27639);
            data.Add(27648);
            data.Add(27659);
            data.Add(27672);
            data.Add(27687);
            data.Add(27702);
            data.Add(27712);
            data.Add(27724);
            data.Add(27736);
            data.Add(27751);
            data.Add(27764);
            data.Add(27773);
            data.Add(27780);
            data.Add(27786);
            data.Add(27790);
            data.Add(27796);
            data.Add(27807);
            data.Add(27818);
            data.Add(27829);
            data.Add(27833);
            data.Add(27835);
            data.Add(27836);
            data.Add(27845);
            data.Add(27855);
            data.Add(27865);
            data.Add(27869);
            data.Add(27872);
            data.Add(27876);
            data.Add(27881);
            data.Add(27889);
            data.Add(27898);
            data.Add(27907);
            data.Add(27914);
            data.Add(27919);
            data.Add(27929);
            data.Add(27940);
            data.Add(27950);
            data.Add(27961);
            data.Add(27971);
            data.Add(27981);
            data.Add(27988);
            data.Add(27992);
            data.Add(27997);
            data.Add(28005);
            data.Add(28017);
            data.Add(28029);
            data.Add(28036);
            data.Add(28034);
            data.Add(28032);
            data.Add(28032);
            data.Add(28040);
            data.Add(28046);
            data.Add(28052);
            data.Add(28055);
            data.Add(28059);
            data.Add(28064);
            data.Add(28070);
            data.Add(28074);
            data.Add(28075);
            data.Add(28079);
            data.Add(28082);
            data.Add(28089);
            data.Add(28095);
            data.Add(28103);
            data.Add(28104);
            data.Add(28102);
            data.Add(28102);
            data.Add(28113);
            data.Add(28128);
            data.Add(28146);
            data.Add(28158);
            data.Add(28165);
            data.Add(28165);
            data.Add(28166);
            data.Add(28169);
            data.Add(28175);
            data.Add(28186);
            data.Add(28196);
            data.Add(28206);
            data.Add(28216);
            data.Add(28227);
            data.Add(28239);
            data.Add(28242);
            data.Add(28244);
            data.Add(28246);
            data.Add(28254);
            data.Add(28261);
            data.Add(28266);
            data.Add(28264);
            data.Add(28262);
            data.Add(28260);
            data.Add(28258);
            data.Add(28259);
            data.Add(28261);
            data.Add(28267);
            data.Add(28273);
            data.Add(28279);
            data.Add(28283);
            data.Add(28288);
            data.Add(28291);
            data.Add(28294);
            data.Add(28299);
            data.Add(28303);
            data.Add(28305);
            data.Add(28304);
            data.Add(28312);
            data.Add(28326);
            data.Add(28345);
            data.Add(28357);
            data.Add(28363);
            data.Add(28370);
            data.Add(28379);
            data.Add(28389);
            data.Add(28396);
            data.Add(28404);
            data.Add(28415);
            data.Add(28426);
            data.Add(28436);
            data.Add(28440);
            data.Add(28449);
            data.Add(28455);
            data.Add(28461);
            data.Add(28462);
            data.Add(28464);
            data.Add(28473);
            data.Add(28481);
            data.Add(28485);
            data.Add(28479);
            data.Add(28477);
            data.Add(28482);
            data.Add(28492);
            data.Add(28494);
            data.Add(28494);
            data.Add(28494);
            data.Add(28501);
            data.Add(28506);
            data.Add(28515);
            data.Add(28527);
            data.Add(28544);
            data.Add(28559);
            data.Add(28570);
            data.Add(28583);
            data.Add(28596);
            data.Add(28604);
            data.Add(28607);
            data.Add(28613);
            data.Add(28625);
            data.Add(28636);
            data.Add(28642);
            data.Add(28646);
            data.Add(28652);
            data.Add(28659);
            data.Add(28667);
            data.Add(28672);
            data.Add(28679);
            data.Add(28686);
            data.Add(28698);
            data.Add(28707);
            data.Add(28710);
            data.Add(28708);
            data.Add(28709);
            data.Add(28712);
            data.Add(28714);
            data.Add(28712);
            data.Add(28719);
            data.Add(28733);
            data.Add(28745);
            data.Add(28752);
            data.Add(28749);
            data.Add(28745);
            data.Add(28745);
            data.Add(28756);
            data.Add(28771);
            data.Add(28783);
            data.Add(28789);
            data.Add(28793);
            data.Add(28796);
            data.Add(28803);
            data.Add(28812);
            data.Add(28823);
            data.Add(28831);
            data.Add(28838);
            data.Add(28838);
            data.Add(28838);
            data.Add(28838);
            data.Add(28848);
            data.Add(28860);
            data.Add(28868);
            data.Add(28866);
            data.Add(28859);
            data.Add(28855);
            data.Add(28855);
            data.Add(28859);
            data.Add(28867);
            data.Add(28871);
            data.Add(28870);
            data.Add(28862);
            data.Add(28854);
            data.Add(28856);
            data.Add(28863);
            data.Add(28871);
            data.Add(28877);
            data.Add(28882);
            data.Add(28888);
            data.Add(28893);
            data.Add(28902);
            data.Add(28909);
            data.Add(28915);
            data.Add(28920);
            data.Add(28927);
            data.Add(28933);
            data.Add(28931);
            data.Add(28927);
            data.Add(28925);
            data.Add(28931);
            data.Add(28945);
            data.Add(28956);
            data.Add(28962);
            data.Add(28959);
            data.Add(28961);
            data.Add(28964);
            data.Add(28965);
            data.Add(28969);
            data.Add(28977);
            data.Add(28983);
            data.Add(28979);
            data.Add(28973);
            data.Add(28967);
            data.Add(28963);
            data.Add(28961);
            data.Add(28965);
            data.Add(28968);
            data.Add(28968);
            data.Add(28968);
            data.Add(28967);
            data.Add(28964);
            data.Add(28960);
            data.Add(28962);
            data.Add(28971);
            data.Add(28984);
            data.Add(28991);
            data.Add(28994);
            data.Add(28994);
            data.Add(28998);
            data.Add(29010);
            data.Add(29025);
            data.Add(29045);
            data.Add(29059);
            data.Add(29066);
            data.Add(29065);
            data.Add(29060);
            data.Add(29062);
            data.Add(29071);
            data.Add(29081);
            data.Add(29085);
            data.Add(29084);
            data.Add(29085);
            data.Add(29086);
            data.Add(29091);
            data.Add(29092);
            data.Add(29093);
            data.Add(29090);
            data.Add(29093);
            data.Add(29095);
            data.Add(29098);
            data.Add(29091);
            data.Add(29088);
            data.Add(29089);
            data.Add(29099);
            data.Add(29109);
            data.Add(29117);
            data.Add(29118);
            data.Add(29120);
            data.Add(29125);
            data.Add(29134);
            data.Add(29145);
            data.Add(29152);
            data.Add(29159);
            data.Add(29171);
            data.Add(29188);
            data.Add(29207);
            data.Add(29221);
            data.Add(29232);
            data.Add(29241);
            data.Add(29249);
            data.Add(29249);
            data.Add(29240);
            data.Add(29234);
            data.Add(29240);
            data.Add(29257);
            data.Add(29273);
            data.Add(29281);
            data.Add(29280);
            data.Add(29273);
            data.Add(29261);
            data.Add(29259);
            data.Add(29262);
            data.Add(29265);
            data.Add(29260);
            data.Add(29261);
            data.Add(29268);
            data.Add(29280);
            data.Add(29292);
            data.Add(29306);
            data.Add(29316);
            data.Add(29325);
            data.Add(29337);
            data.Add(29348);
            data.Add(29352);
            data.Add(29356);
            data.Add(29372);
            data.Add(29394);
            data.Add(29408);
            data.Add(29414);
            data.Add(29421);
            data.Add(29428);
            data.Add(29431);
            data.Add(29436);
            data.Add(29442);
            data.Add(29447);
            data.Add(29452);
            data.Add(29465);
            data.Add(29478);
            data.Add(29475);
            data.Add(29466);
            data.Add(29458);
            data.Add(29461);
            data.Add(29460);
            data.Add(29459);
            data.Add(29460);
            data.Add(29461);
            data.Add(29466);
            data.Add(29468);
            data.Add(29470);
            data.Add(29463);
            data.Add(29457);
            data.Add(29453);
            data.Add(29457);
            data.Add(29467);
            data.Add(29480);
            data.Add(29487);
            data.Add(29481);
            data.Add(29474);
            data.Add(29474);
            data.Add(29476);
            data.Add(29467);
            data.Add(29456);
            data.Add(29452);
            data.Add(29453);
            data.Add(29451);
            data.Add(29440);
            data.Add(29428);
            data.Add(29425);
            data.Add(29423);
            data.Add(29421);
            data.Add(29411);
            data.Add(29397);
            data.Add(29383);
            data.Add(29378);
            data.Add(29377);
            data.Add(29370);
            data.Add(29359);
            data.Add(29348);
            data.Add(29341);
            data.Add(29332);
            data.Add(29324);
            data.Add(29319);
            data.Add(29313);
            data.Add(29301);
            data.Add(29285);
            data.Add(29269);
            data.Add(29266);
            data.Add(29267);
            data.Add(29265);
            data.Add(29256);
            data.Add(29253);
            data.Add(29248);
            data.Add(29237);
            data.Add(29217);
            data.Add(29200);
            data.Add(29189);
            data.Add(29179);
            data.Add(29172);
            data.Add(29162);
            data.Add(29148);
            data.Add(29129);
            data.Add(29103);
            data.Add(29072);
            data.Add(29047);
            data.Add(29031);
            data.Add(29020);
            data.Add(29005);
            data.Add(28986);
            data.Add(28966);
            data.Add(28951);
            data.Add(28939);
            data.Add(28924);
            data.Add(28907);
            data.Add(28890);
            data.Add(28875);
            data.Add(28861);
            data.Add(28850);
            data.Add(28835);
            data.Add(28822);
            data.Add(28806);
            data.Add(28790);
            data.Add(28774);
            data.Add(28761);
            data.Add(28748);
            data.Add(28730);
            data.Add(28705);
            data.Add(28683);
            data.Add(28660);
            data.Add(28638);
            data.Add(28617);
            data.Add(28599);
            data.Add(28583);
            data.Add(28565);
            data.Add(28542);
            data.Add(28517);
            data.Add(28497);
            data.Add(28477);
            data.Add(28460);
            data.Add(28444);
            data.Add(28426);
            data.Add(28406);
            data.Add(28387);
            data.Add(28369);
            data.Add(28354);
            data.Add(28339);
            data.Add(28324);
            data.Add(28311);
            data.Add(28301);
            data.Add(28285);
            data.Add(28268);
            data.Add(28254);
            data.Add(28247);
            data.Add(28239);
            data.Add(28223);
            data.Add(28208);
            data.Add(28194);
            data.Add(28175);
            data.Add(28155);
            data.Add(28130);
            data.Add(28106);
            data.Add(28081);
            data.Add(28062);
            data.Add(28045);
            data.Add(28026);
            data.Add(28004);
            data.Add(27977);
            data.Add(27959);
            data.Add(27947);
            data.Add(27932);
            data.Add(27906);
            data.Add(27878);
            data.Add(27854);
            data.Add(27836);
            data.Add(27826);
            data.Add(27813);
            data.Add(27793);
            data.Add(27764);
            data.Add(27741);
            data.Add(27726);
            data.Add(27706);
            data.Add(27682);
            data.Add(27665);
            data.Add(27658);
            data.Add(27649);
            data.Add(27628);
            data.Add(27604);
            data.Add(27582);
            data.Add(27572);
            data.Add(27566);
            data.Add(27543);
            data.Add(27515);
            data.Add(27491);
            data.Add(27470);
            data.Add(27443);
            data.Add(27416);
            data.Add(27395);
            data.Add(27380);
            data.Add(27353);
            data.Add(27323);
            data.Add(27301);
            data.Add(27285);
            data.Add(27267);
            data.Add(27242);
            data.Add(27216);
            data.Add(27189);
            data.Add(27164);
            data.Add(27143);
            data.Add(27125);
            data.Add(27107);
            data.Add(27088);
            data.Add(27070);
            data.Add(27049);
            data.Add(27021);
            data.Add(26997);
            data.Add(26981);
            data.Add(26961);
            data.Add(26932);
            data.Add(26903);
            data.Add(26880);
            data.Add(26848);
            data.Add(26812);
            data.Add(26771);
            data.Add(26740);
            data.Add(26715);
            data.Add(26688);
            data.Add(26658);
            data.Add(26625);
            data.Add(26594);
            data.Add(26561);
            data.Add(26527);
            data.Add(26497);
            data.Add(26473);
            data.Add(26449);
            data.Add(26415);
            data.Add(26382);
            data.Add(26357);
            data.Add(26334);
            data.Add(26309);
            data.Add(26279);
            data.Add(26245);
            data.Add(26217);
            data.Add(26190);
            data.Add(26162);
            data.Add(26133);
            data.Add(26110);
            data.Add(26082);
            data.Add(26045);
            data.Add(26006);
            data.Add(25970);
            data.Add(25938);
            data.Add(25909);
            data.Add(25881);
            data.Add(25848);
            data.Add(25812);
            data.Add(25775);
            data.Add(25741);
            data.Add(25704);
            data.Add(25666);
            data.Add(25624);
            data.Add(25588);
            data.Add(25552);
            data.Add(25525);
            data.Add(25499);
            data.Add(25470);
            data.Add(25434);
            data.Add(25402);
            data.Add(25370);
            data.Add(25332);
            data.Add(25294);
            data.Add(25266);
            data.Add(25246);
            data.Add(25212);
            data.Add(25174);
            data.Add(25142);
            data.Add(25111);
            data.Add(25077);
            data.Add(25036);
            data.Add(24997);
            data.Add(24960);
            data.Add(24925);
            data.Add(24889);
            data.Add(24848);
            data.Add(24805);
            data.Add(24764);
            data.Add(24727);
            data.Add(24692);
            data.Add(24660);
            data.Add(24631);
            data.Add(24596);
            data.Add(24558);
            data.Add(24516);
            data.Add(24483);
            data.Add(24456);
            data.Add(24433);
            data.Add(24408);
            data.Add(24381);
            data.Add(24353);
            data.Add(24319);
            data.Add(24288);
            data.Add(24264);
            data.Add(24231);
            data.Add(24184);
            data.Add(24137);
            data.Add(24108);
            data.Add(24086);
            data.Add(24058);
            data.Add(24023);
            data.Add(23989);
            data.Add(23957);
            data.Add(23927);
            data.Add(23889);
            data.Add(23847);
            data.Add(23798);
            data.Add(23749);
            data.Add(23710);
            data.Add(23686);
            data.Add(23660);
            data.Add(23621);
            data.Add(23585);
            data.Add(23555);
            data.Add(23531);
            data.Add(23503);
            data.Add(23470);
            data.Add(23438);
            data.Add(23406);
            data.Add(23367);
            data.Add(23328);
            data.Add(23289);
            data.Add(23251);
            data.Add(23224);
            data.Add(23195);
            data.Add(23167);
            data.Add(23137);
            data.Add(23105);
            data.Add(23065);
            data.Add(23023);
            data.Add(22981);
            data.Add(22944);
            data.Add(22909);
            data.Add(22866);
            data.Add(22818);
            data.Add(22777);
            data.Add(22746);
            data.Add(22719);
            data.Add(22682);
            data.Add(22642);
            data.Add(22610);
            data.Add(22577);
            data.Add(22543);
            data.Add(22509);
            data.Add(22476);
            data.Add(22442);
            data.Add(22406);
            data.Add(22373);
            data.Add(22346);
            data.Add(22314);
            data.Add(22278);
            data.Add(22241);
            data.Add(22209);
            data.Add(22174);
            data.Add(22133);
            data.Add(22092);
            data.Add(22053);
            data.Add(22011);
            data.Add(21968);
            data.Add(21923);
            data.Add(21879);
            data.Add(21837);
            data.Add(21796);
            data.Add(21749);
            data.Add(21698);
            data.Add(21652);
            data.Add(21614);
            data.Add(21578);
            data.Add(21546);
            data.Add(21512);
            data.Add(21477);
            data.Add(21441);
            data.Add(21401);
            data.Add(21364);
            data.Add(21323);
            data.Add(21280);
            data.Add(21238);
            data.Add(21196);
            data.Add(21155);
            data.Add(21118);
            data.Add(21082);
            data.Add(21046);
            data.Add(21003);
            data.Add(20958);
            data.Add(20907);
            data.Add(20858);
            data.Add(20818);
            data.Add(20783);
            data.Add(20743);
            data.Add(20692);
            data.Add(20643);
            data.Add(20597);
            data.Add(20551);
            data.Add(20503);
            data.Add(20454);
            data.Add(20409);
            data.Add(20369);
            data.Add(20329);
            data.Add(20286);
            data.Add(20244);
            data.Add(20209);
            data.Add(20174);
            data.Add(20133);
            data.Add(20088);
            data.Add(20046);
            data.Add(20011);
            data.Add(19973);
            data.Add(19931);
            data.Add(19885);
            data.Add(19837);
            data.Add(19793);
            data.Add(19749);
            data.Add(19704);
            data.Add(19660);
            data.Add(19612);
            data.Add(19560);
            data.Add(19509);
            data.Add(19459);
            data.Add(19413);
            data.Add(19374);
            data.Add(19338);
            data.Add(19301);
            data.Add(19261);
            data.Add(19214);
            data.Add(19163);
            data.Add(19117);
            data.Add(19074);
            data.Add(19033);
            data.Add(18994);
            data.Add(18957);
            data.Add(18914);
            data.Add(18872);
            data.Add(18830);
            data.Add(18785);
            data.Add(18747);
            data.Add(18712);
            data.Add(18673);
            data.Add(18630);
            data.Add(18592);
            data.Add(18548);
            data.Add(18499);
            data.Add(18449);
            data.Add(18400);
            data.Add(18355);
            data.Add(18310);
            data.Add(18259);
            data.Add(18210);
            data.Add(18164);
            data.Add(18117);
            data.Add(18072);
            data.Add(18029);
            data.Add(17981);
            data.Add(17931);
            data.Add(17895);
            data.Add(17857);
            data.Add(17818);
            data.Add(17780);
            data.Add(17742);
            data.Add(17700);
            data.Add(17653);
            data.Add(17606);
            data.Add(17563);
            data.Add(17527);
            data.Add(17487);
            data.Add(17446);
            data.Add(17408);
            data.Add(17368);
            data.Add(17323);
            data.Add(17276);
            data.Add(17227);
            data.Add(17180);
            data.Add(17134);
            data.Add(17090);
            data.Add(17048);
            data.Add(17005);
            data.Add(16963);
            data.Add(16923);
            data.Add(16878);
            data.Add(16831);
            data.Add(16786);
            data.Add(16744);
            data.Add(16702);
            data.Add(16661);
            data.Add(16620);
            data.Add(16578);
            data.Add(16533);
            data.Add(16488);
            data.Add(16445);
            data.Add(16402);
            data.Add(16357);
            data.Add(16312);
            data.Add(16270);
            data.Add(16228);
            data.Add(16181);
            data.Add(16130);
            data.Add(16079);
            data.Add(16035);
            data.Add(15993);
            data.Add(15946);
            data.Add(15893);
            data.Add(15837);
            data.Add(15794);
            data.Add(15754);
            data.Add(15703);
            data.Add(15652);
            data.Add(15611);
            data.Add(15572);
            data.Add(15525);
            data.Add(15474);
            data.Add(15424);
            data.Add(15375);
            data.Add(15329);
            data.Add(15285);
            data.Add(15240);
            data.Add(15196);
            data.Add(15148);
            data.Add(15100);
            data.Add(15056);
            data.Add(15008);
            data.Add(14953);
            data.Add(14901);
            data.Add(14856);
            data.Add(14806);
            data.Add(14748);
            data.Add(14696);
            data.Add(14649);
            data.Add(14599);
            data.Add(14556);
            data.Add(14517);
            data.Add(14472);
            data.Add(14418);
            data.Add(14361);
            data.Add(14310);
            data.Add(14266);
            data.Add(14221);
            data.Add(14172);
            data.Add(14125);
            data.Add(14074);
            data.Add(14017);
            data.Add(13962);
            data.Add(13908);
            data.Add(13857);
            data.Add(13805);
            data.Add(13747);
            data.Add(13689);
            data.Add(13636);
            data.Add(13585);
            data.Add(13530);
            data.Add(13464);
            data.Add(13396);
            data.Add(13335);
            data.Add(13277);
            data.Add(13224);
            data.Add(13171);
            data.Add(13112);
            data.Add(13048);
            data.Add(12989);
            data.Add(12932);
            data.Add(12874);
            data.Add(12810);
            data.Add(12747);
            data.Add(12686);
            data.Add(12626);
            data.Add(12561);
            data.Add(12494);
            data.Add(12431);
            data.Add(12372);
            data.Add(12307);
            data.Add(12238);
            data.Add(12171);
            data.Add(12100);
            data.Add(12030);
            data.Add(11964);
            data.Add(11900);
            data.Add(11832);
            data.Add(11758);
            data.Add(11679);
            data.Add(11600);
            data.Add(11525);
            data.Add(11454);
            data.Add(11391);
            data.Add(11329);
            data.Add(11256);
            data.Add(11174);
            data.Add(11095);
            data.Add(11026);
            data.Add(10962);

            // input and data refer to the same list object; the assignment copies nothing.
            var input = data;

            // With range 5 and decay 0.8 each inner output point is a weighted average of 11
            // samples whose weights are 0.8 raised to the distance from the centre. The first five
            // and last five outputs are not averaged but extrapolated from the slope of the
            // averaged points next to them.
            var outputBefore = BoxcarDecaySmooth(input, 5, 0.8);
            var asFloat = outputBefore.Select(i => (float) i).ToList();
        }

        [Obsolete("This is still a test function")]
        /// <summary>
        /// Box Car smoother
        /// </summary>
        /// <param name="input">input spectrum</param>
        /// <param name="range">smoothed range</param>
        /// <param name="decay">box decay: mxDecay</param>
        /// <returns>Smoothed List of doubles.</returns>
        private static List<double> BoxcarDecaySmooth(List<double> input, int range, double decay)
        {
            // Copies the list into an array for indexed reads; the caller's list is never written
            // to.
            double[] input2 = input.ToArray();
            // Output has the input's length and is filled in two passes: inner positions by
            // averaging, then the range positions at each edge by extrapolation.
            double[] output = new double[input2.Length];
            // coeff[d] is the weight for a sample d positions from the centre, used on both sides,
            // so the kernel is symmetric.
            double[] coeff = Coefficients(range, decay);
            double sum = 0;
            // The sum counts the centre weight once and every other weight twice. For range 5 and
            // decay 0.8 that is 1 + 2 × (0.8 + 0.64 + 0.512 + 0.4096 + 0.32768) = 6.37856.
            // Dividing by it makes the weights add up to 1, so a constant input comes back
            // unchanged.
            for (int i = -range; i <= range; i++) sum = sum + coeff[Math.Abs(i)];

            // Fill the output vector with average data
            for (int j = range; j < output.Length - range; j++)
            {
                // Accumulator for one window; it is reset for each output position so earlier
                // windows do not leak in.
                double s0 = 0.0;
                // j starts at range and stops at Length - range - 1, so j + i stays within the
                // array for every offset from -range to +range. Positions closer to either end are
                // left at zero here and filled by the wing step.
                for (int i = -range; i <= range; i++) s0 += input2[j + i] * coeff[Math.Abs(i)];
                // Normalising by the weight sum keeps the output on the input's scale. With decay
                // 1 every weight is 1 and this becomes a plain moving average over 2 × range + 1
                // samples.
                output[j] = s0 / sum;
            }

            // Filled the wings with the natural trend (linear regression along "range" points): assumes that input was smoothed within the range
            double param2 = 0;
            // param2 and param4 collect slope estimates at the left and right edges of the filled
            // region. The wing reads use positions n0 to n0 + range and n1 - range to n1, so the
            // input needs at least 2 × range + 1 samples.
            double param4 = 0;

            // n0 is the first averaged position and n1 the last. For 1901 samples and range 5 they
            // are 5 and 1895, leaving positions 0–4 and 1896–1900 to be extrapolated.
            int n0 = range;
            int n1 = output.Length - range - 1;

            // Summing over distances 1 to range and averaging later gives a slope estimate that
            // depends on all range neighbours rather than only the nearest one.
            for (int i = 1; i <= range; i++)
            {
                // Each term is the change per step from n0 + i back to n0, so it points outward
                // (leftward). If the averaged values rise by 3 per step to the right, every term
                // is (v − (v + 3i)) / i = −3.
                param2 += (output[n0] - output[n0 + i]) / i;
                // Mirror of the left edge: each term is the change per step from n1 - i toward n1,
                // which continues outward past the right end.
                param4 += (output[n1] - output[n1 - i]) / i;
            }

            // Mean outward slope per step. Continuing the example above, param2_i is −3, so the
            // curve keeps falling by 3 per step as it runs left past n0.
            double param2_i = param2 / range;
            double param4_i = param4 / range;

            for (int i = 1; i <= range; i++)
            {
                // Straight-line extrapolation from the last averaged point: i steps outward adds i
                // times the mean slope. With output[n0] = 100 and slope −3, positions n0−1 and
                // n0−2 get 97 and 94.
                double pr2 = output[n0] + param2_i * i;
                double pr4 = output[n1] + param4_i * i;
                // Writes into positions 0 to range − 1, which the averaging pass never touched, so
                // no averaged value is overwritten.
                output[n0 - i] = pr2;  
                // Writes positions n1 + 1 to Length − 1, the right wing, likewise untouched by the
                // averaging pass.
                output[n1 + i] = pr4;
            }

            // Returns a new list; the output array is not exposed to the caller.
            return output.ToList();
        }

        /// <summary>
        /// Calculates the bin-package for boxCarSmoother
        /// </summary>
        /// <param name="range"></param>
        /// <param name="decay"></param>
        /// <returns></returns>
        private static double[] Coefficients(int range, double decay)
        {
            // One weight per distance from 0 to range, since the kernel is symmetric and the
            // smoother indexes by absolute offset.
            double[] result = new double[range + 1];
            // Weight for distance i is decay to the power i, so the centre always gets 1. For
            // decay 0.8 the weights are 1, 0.8, 0.64, 0.512, and so on; decay 1 gives equal
            // weights, and decay 0 keeps only the centre sample (0 to the power 0 is 1).
            for (int i = 0; i <= range; i++) result[i] = Math.Pow(decay, i);
            return result;
        }

        /// <summary>
        /// Subtracts the elements of data2 from the elements of data1.
        /// Returns an empty list if the lists are a different length
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        public static List<float> SubtractWithOffset(List<float> data1, List<float> data2, int verticalOffset)
        {
            // Starts empty and is returned unchanged when the lengths differ, so an empty result
            // is the caller's only sign of a mismatch.
            var subtractedList = new List<float>();
            try
            {
                // The length check is the guard that keeps data2[i] in range for every index of
                // data1.
                if (data1.Count == data2.Count)
                {
                    // Element i becomes data1[i] − data2[i] + verticalOffset, with the int offset
                    // converted to float. For example 500 − 420 + 100 gives 180. The offset lifts
                    // the result so small negative differences near the baseline come out positive
                    // when the offset is large enough.
                    subtractedList.AddRange(data1.Select((t, i) => (t - data2[i]) + verticalOffset));
                }
            }
            catch (Exception e)
            {
                // A null list makes the Count access throw NullReferenceException, which lands
                // here; the failure is logged and the list is returned without rethrowing.
                SystemLogger.Exception(Logger, "SubtractWithOffset", e);
            }

            // Result order matches data1, one value per input sample when the lengths agree.
            return subtractedList;
        }

        /// <summary>
        /// Calculates the baseline of a given SpectrumItem, and subtracts the baseline from the base spectrum.
        /// </summary>
        /// <param name="spectrumItem"></param>
        /// <param name="width"></param>
        /// <param name="verticalOffset"></param>
        /// <returns></returns>
        public static List<float> BaselineSpectrumItem(SpectrumItem spectrumItem, int width, int verticalOffset = 100)
        {
            // Remains empty if any step of the pipeline throws, so callers get an empty list
            // rather than an exception.
            var subtractedList = new List<float>();
            try
            {
                // Window minima become anchor points, and the interpolator fills every index from
                // 0 to Count − 1, so the baseline has exactly as many values as the spectrum and
                // the length check in SubtractWithOffset passes. A spectrum shorter than width
                // makes the first window read past its end; that exception is caught below.
                var fullBaselineList = ConvertToListFloat(LinearInterpolator(CalculateBaselinePoints(spectrumItem.Intensities, width)));
                // Subtracts the baseline sample by sample and adds verticalOffset, which defaults
                // to 100. A sample of 900 over a baseline value of 850 becomes 150.
                subtractedList = SubtractWithOffset(spectrumItem.Intensities, fullBaselineList, verticalOffset);
            }
            catch (Exception e)
            {
                // Failures are logged under this method's name and the empty list falls through to
                // the return.
                SystemLogger.Exception(Logger, "BaselineSpectrumItem", e);
            }
            // On success there is one value per input sample, in the same order as the spectrum's
            // intensities.
            return subtractedList;
        }

        /// <summary>
        /// Baselines the first count intensities as BaselineSpectrumItem does.
        /// </summary>
        public static List<float> Baseline(List<float> intensities, int count, int width = 115)
        {
            // Take copies the first count values into a new list inside a temporary SpectrumItem.
            // A count larger than the list keeps every value, and a count of zero gives an empty
            // spectrum, which the first window cannot read, so the result is empty. The vertical
            // offset stays at its default of 100.
            return BaselineSpectrumItem(new SpectrumItem { Intensities = intensities.Take(count).ToList() }, width);
        }

        /// <summary>
        /// Baselines the first count intensities of a spectrum with the default width.
        /// </summary>
        public static List<float> Baseline(SpectrumItem spectrumItem, int count)
        {
            // Uses the default width of 115 from the list-based overload.
            return Baseline(spectrumItem.Intensities, count);
        }

        /// <summary>
        /// Scales the intensities so that the largest is 1.
        /// </summary>
        public static List<double> Normalize(List<float> intensities)
        {
            // Widens each float to double before passing the list to SpectralConvert.Normalize and
            // returns that result unchanged.
            return SpectralConvert.Normalize(intensities.Select(x => (double)x).ToList());
        }

        /// <summary>
        /// Running the alternate interp/baseline and subtracting the baseline from the base spectrum.
        /// </summary>
        /// <param name="spectrumItem"></param>
        /// <returns></returns>
        public static List<float> BaselineSpectrumItemTest(SpectrumItem spectrumItem)
        {
            // Stays empty if the array-based pipeline throws.
            var subtractedList = new List<float>();
            try
            {
                // Same pipeline as BaselineSpectrumItem but with the array-based baseline and
                // interpolator and a fixed width of 115. AlanInterpolator uses 2000-slot arrays,
                // so spectra longer than 2000 samples throw IndexOutOfRangeException; it is caught
                // below and the result is empty.
                var fullBaselineList = ConvertToListFloat(AlanInterpolator(AlanBaseline(spectrumItem.Intensities, 115)));
                // Uses the same fixed offset of 100 as the default in BaselineSpectrumItem.
                subtractedList = SubtractWithOffset(spectrumItem.Intensities, fullBaselineList, 100);
            }
            catch (Exception e)
            {
                // Any failure is logged and the empty list is returned.
                SystemLogger.Exception(Logger, "BaselineSpectrumItem", e);
            }
            return subtractedList;
        }

        /// <summary>
        /// This method will calculate the baseline points of a raw spectrum input.
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> CalculateBaselinePoints(List<float> inputData, int width)
        {
            // Each pair is (sample index, intensity), and pairs are stored in rising index order
            // from 0 to Count − 1, which LinearInterpolator depends on.
            var baselinePointList = new List<Tuple<int, float>>();
            // Any real sample is below float.MaxValue, so the first one examined always replaces
            // this start value; −99 marks that no sample has been chosen yet.
            var minPointPair = new Tuple<int, float>(-99, float.MaxValue);

            // First window covers indices 0 to width − 1; it needs Count ≥ width. The strict
            // less-than keeps the earliest of several equal minima.
            for (int i = 0; i < width; i++)
            {
                if (inputData[i] < minPointPair.Item2)
                {
                    minPointPair = new Tuple<int, float>(i, inputData[i]);
                }
            }
            // When the lowest sample is at index 0 it serves as both the start anchor and the
            // first minimum.
            if (minPointPair.Item1 == 0)
            {
                // Adding it once avoids two points at index 0, which would give the interpolator a
                // zero-length segment.
                baselinePointList.Add(minPointPair);
            }
            else
            {
                // Otherwise a start anchor at index 0 takes the minimum's value, so the baseline
                // is flat up to the minimum. If width is 115 and the lowest early sample is 40 at
                // index 12, the points begin (0, 40), (12, 40).
                baselinePointList.Add(new Tuple<int, float>(0, minPointPair.Item2));
                baselinePointList.Add(minPointPair);
            }

            // Windows start at width and step by one to Count − width − 1, so the last window ends
            // at Count − 2. Start positions 1 to width − 1 are not examined. With Count ≤ 2 ×
            // width this loop does not run and only the first window's minimum is used.
            for (int i = width; i < inputData.Count - width; i++)
            {
                // Reset per window so each window's minimum is found independently of the previous
                // one.
                minPointPair = new Tuple<int, float>(-99, float.MaxValue);
                for (int j = 0; j < width; j++)
                {
                    if (inputData[j + i] < minPointPair.Item2)
                    {
                        minPointPair = new Tuple<int, float>(j + i, inputData[j + i]);
                    }
                }
                // Neighbouring windows often share their minimum, and comparing against the last
                // stored index drops those repeats. Stored indices keep rising, because a window's
                // minimum is either the previous one still inside it or a sample further right.
                if (minPointPair.Item1 != baselinePointList.Last().Item1)
                {
                    baselinePointList.Add(minPointPair);
                }
            }

            // Adds an end anchor at Count − 1 carrying the last minimum's value, giving a flat
            // tail. It is skipped only when that minimum already sits at the final index, which
            // needs the first window to reach the end of the data.
            if (minPointPair.Item1 != inputData.Count - 1)
            {
                baselinePointList.Add(new Tuple<int, float>((inputData.Count - 1), minPointPair.Item2));
            }
            // Anchor points only; a value for every sample comes from passing this list to an
            // interpolator.
            return baselinePointList;
            
        }

        /// <summary>
        /// This method will calculate baseline points using an alternate formulation of the baseline algorithm, for debugging.
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> FluorescentBaselineTesting(List<float> inputData, int width)
        {
            // Same (index, intensity) layout and rising order as CalculateBaselinePoints.
            var timBaselineList = new List<Tuple<int, float>>();
            // This start value survives only when the loop below does not run (Count ≤ width). The
            // result is then the single point (Count − 1, float.MaxValue).
            var minPointPair = new Tuple<int, float>(-99, float.MaxValue);

            // Unlike CalculateBaselinePoints, windows start at every position from 0, including 1
            // to width − 1, so minima of those early windows can add points.
            for (int i = 0; i < inputData.Count - width; i++)
            {
                // Reset at each start position so every window is searched independently.
                minPointPair = new Tuple<int, float>(-99, float.MaxValue);
                for (int j = 0; j < width; j++)
                {
                    if (inputData[j + i] < minPointPair.Item2)
                    {
                        minPointPair = new Tuple<int, float>(j + i, inputData[j + i]);
                    }
                }

                // The first window sets up the start of the list the same way
                // CalculateBaselinePoints does.
                if (i == 0)
                {
                    // Adds a flat start anchor at index 0 only when the first minimum is
                    // elsewhere, so index 0 never appears twice.
                    if (minPointPair.Item1 != 0)
                    {
                        timBaselineList.Add(new Tuple<int, float>(0, minPointPair.Item2));
                    }
                    timBaselineList.Add(minPointPair);
                }
                else
                {
                    // Later windows add their minimum only when it differs from the last stored
                    // index, dropping the repeats from overlapping windows.
                    if (minPointPair.Item1 != timBaselineList.Last().Item1)
                    {
                        timBaselineList.Add(minPointPair);
                    }
                }
            }

            // End anchor at Count − 1 with the last window's minimum value, unless that minimum
            // already sits at the final index.
            if (minPointPair.Item1 != inputData.Count - 1)
            {
                timBaselineList.Add(new Tuple<int, float>((inputData.Count - 1), minPointPair.Item2));
            }
            return timBaselineList;
        }

        /// <summary>
        /// Uses a similar algorithm to CalculateBaselinePoints, but is vastly different in syntax.
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> AlanBaseline(List<float> inputData, int width)
        {
            // Sample count; it sets the copy length, the slot array sizes and the final anchor
            // index.
            int specCnt = inputData.Count;

            // Array copy of the input so the loops below use plain array indexing; the input list
            // is not changed.
            float[] inputDataArray = new float[specCnt];

            for (int i = 0; i < specCnt; i++)
            {
                inputDataArray[i] = inputData[i];
            }

            // Stored points get one slot per input sample plus spare slots. Slots still holding
            // int.MinValue count as unused and are filtered out at the end.
            int[] indArray = new int[specCnt + 3];
            for (int i = 0; i < indArray.Count(); i++)
            {
                indArray[i] = int.MinValue;
            }

            // Value slots mirror the index slots one-for-one. They also start at int.MinValue
            // converted to float, but only indArray is checked when filtering, so these slots just
            // carry the value for each stored index.
            float[] intArray = new float[specCnt + 3];
            for (int i = 0; i < intArray.Count(); i++)
            {
                intArray[i] = int.MinValue;
            }

            // ind = −99 means no sample found yet. A sample is taken only when it is below
            // intMini's starting value, so a window in which every sample is at or above it leaves
            // ind at −99. This is the one place where this method can differ from
            // CalculateBaselinePoints, which starts from float.MaxValue.
            int ind = -99;
            float intMini = 3.06E+08f;

            // loops is the slot number of the most recently stored point, used both to store new
            // points and to compare with them.
            int loops = 0;

            // First window over indices 0 to width − 1, with the strict less-than keeping the
            // earliest of equal minima.
            for(int i = 0; i < width; i++)
            {
                if (inputDataArray[i] < intMini)
                {
                    ind = i;
                    intMini = inputDataArray[i];
                }
            }

            // A minimum at index 0 fills slot 0 alone, and loops stays 0.
            if (ind == 0)
            {
                indArray[0] = ind;
                intArray[0] = intMini;
                loops = 0;
            }
            else
            {
                // Otherwise slot 0 is a flat start anchor at index 0 with the minimum's value,
                // slot 1 is the minimum itself, and loops becomes 1.
                indArray[0] = 0;
                intArray[0] = intMini;
                indArray[1] = ind;
                intArray[1] = intMini;
                loops = 1;
            }

            // Same window range as CalculateBaselinePoints: start positions width to specCnt −
            // width − 1, with the last window ending at specCnt − 2.
            for (int i = width; i < specCnt - width; i++)
            {
                // Reset per window; the search is independent of earlier windows.
                ind = -99;
                intMini = 3.06E+08f;
                for (int j = 0; j < width; j++)
                {
                    if (inputDataArray[j + i] < intMini)
                    {
                        ind = j + i;
                        intMini = inputDataArray[j + i];
                    }
                }
                
                // Stores the window minimum only when its index differs from the last stored one.
                // At most 2 + (specCnt − 2 × width) + 1 slots are ever filled, which fits within
                // the specCnt + 3 slots allocated.
                if (ind != indArray[loops])
                {
                    loops++;
                    indArray[loops] = ind;
                    intArray[loops] = intMini;
                }
            }

            // ind here comes from the last window searched, or from the first window if none slid.
            // The end anchor at specCnt − 1 takes that window's minimum value.
            if (ind != (specCnt - 1))
            {
                loops++;
                indArray[loops] = specCnt - 1;
                intArray[loops] = intMini;
            }

            // Built in slot order, so indices come out rising from 0, the order AlanInterpolator
            // expects.
            var baselineTimList = new List<Tuple<int, float>>();

            // Both arrays always have the same number of slots, so this check always passes. Output order
            // follows slot order, which is the order in which points were found.
            if (indArray.Count() == intArray.Count())
            {
                // Walks every slot, including the unused tail, and keeps only the filled ones.
                for (int i = 0; i < indArray.Count(); i++)
                {
                    // Slots still at int.MinValue were never written and are skipped.
                    if (indArray[i] != int.MinValue)
                    {
                        baselineTimList.Add(new Tuple<int, float>(indArray[i], intArray[i]));
                    }
                }
            }

            return baselineTimList;
        }

        /// <summary>
        /// Simply converts a List of Tuples of int float to a List of floats.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<float> ConvertToListFloat(List<Tuple<int, float>> data)
        {
            // Pre-sized to the input count; one float per tuple.
            var resultFloatList = new List<float>(data.Count);
            // Keeps only the intensities, in input order. Position k of the result matches sample
            // k only when the indices run 0, 1, 2, … without gaps, as the interpolators produce.
            resultFloatList.AddRange(data.Select(tuple => tuple.Item2));
            return resultFloatList;
        }

        /// <summary>
        /// Simply converts a List of Tuples of int float to a List of ints (the indices).
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<int> ConvertToListInt(List<Tuple<int, float>> data)
        {
            // Pre-sized to the input count; one int per tuple.
            var resultFloatList = new List<int>(data.Count);
            // Keeps only the indices, in input order.
            resultFloatList.AddRange(data.Select(tuple => tuple.Item1));
            return resultFloatList;
        }

        /// <summary>
        /// This is a pseudo-linear interpolator.
        /// </summary>
        /// <param name="pointsToInterpolate"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> LinearInterpolator(List<Tuple<int, float>> pointsToInterpolate)
        {
            // One tuple per sample index between the first and last anchor, both included, when
            // the anchors have strictly rising indices.
            var interpolatedData = new List<Tuple<int, float>>();
            // Visits each pair of neighbouring anchors. An empty input skips the loop, then Last()
            // throws InvalidOperationException; a single point comes back as a one-element list.
            for (int i = 0; i < pointsToInterpolate.Count - 1; i++)
            {
                int initialIndex = pointsToInterpolate[i].Item1;
                int finalIndex = pointsToInterpolate[i+1].Item1;

                // Expected to be positive. A repeated index gives 0, the float division yields
                // infinity or NaN, the inner loop is skipped, and the start point is emitted
                // twice, so the output grows by one.
                int indexDelta = finalIndex - initialIndex;

                float initialIntensity = pointsToInterpolate[i].Item2;
                float finalIntensity = pointsToInterpolate[i+1].Item2;

                // Change in intensity per index step. For anchors (0, 10) and (4, 18) it is 2.
                var tempFloat = (finalIntensity - initialIntensity) / indexDelta;

                // The segment's start is emitted exactly; its end is not, because the next segment
                // emits it as its own start, so shared anchors are not duplicated.
                interpolatedData.Add(new Tuple<int, float>(initialIndex, initialIntensity));
                // Runs from initialIndex + 1 to finalIndex − 1, adding indexDelta − 1 values.
                // Continuing the example gives indices 1, 2 and 3 with values 12, 14 and 16.
                for (int j = initialIndex + 1; j < indexDelta + initialIndex; j++)
                {
                    // Each value is built from the previous output value plus the step, so float
                    // rounding builds up along long segments instead of being recomputed from the
                    // endpoints.
                    interpolatedData.Add(new Tuple<int, float>(interpolatedData.Last().Item1 + 1, interpolatedData.Last().Item2 + tempFloat));
                }
            }
            // The final anchor is not emitted by any segment, so it is appended here unchanged.
            interpolatedData.Add(pointsToInterpolate.Last());
            return interpolatedData;
        }

        /// <summary>
        /// Interpolates a curve from a series of points.
        /// </summary>
        /// <param name="pointsToInterpolate"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> AlanInterpolator(List<Tuple<int, float>> pointsToInterpolate)
        {
            // Result pairs are (sample index, value), collected at the end from the filled
            // positions.
            var floatList = new List<Tuple<int, float>>();
            int loops;

            // Number of anchor points; it bounds both the copy and the segment loop.
            var upperLimit = pointsToInterpolate.Count;

            // Fixed 2000-slot arrays: the point count and every sample index must stay below 2000,
            // or an array write throws IndexOutOfRangeException.
            int[] arrayBaseIndex = new int[2000];
            for (int i = 0; i < arrayBaseIndex.Count(); i++)
            {
                arrayBaseIndex[i] = int.MinValue;
            }

            // Anchor values in parallel with arrayBaseIndex; slots past the point count keep the
            // sentinel and are never read.
            float[] arrayBaseInt = new float[2000];
            for (int i = 0; i < arrayBaseInt.Count(); i++)
            {
                arrayBaseInt[i] = int.MinValue;
            }

            // Copies each anchor into the parallel index and value arrays.
            for (int i = 0; i < pointsToInterpolate.Count; i++)
            {
                arrayBaseIndex[i] = pointsToInterpolate[i].Item1;
                arrayBaseInt[i] = pointsToInterpolate[i].Item2;
            }

            // Indexed by sample position rather than by anchor. Positions never written keep
            // int.MinValue and are dropped when the result is collected.
            float[] arrayNewInt = new float[2000];
            for (int i = 0; i < arrayNewInt.Count(); i++)
            {
                arrayNewInt[i] = int.MinValue;
            }

            // loops is the position where the next segment's start value is written. When the
            // first anchor is at index 0, as both baseline methods produce, loops equals
            // baseIndex0 at the start of every segment.
            loops = 0;
            for (int i = 0; i < upperLimit - 1; i++)
            {
                int baseIndex0 = arrayBaseIndex[i];
                int baseIndex1 = arrayBaseIndex[i + 1];
                int tempInt = baseIndex1 - baseIndex0;
                float baseInt0 = arrayBaseInt[i];
                float baseInt1 = arrayBaseInt[i + 1];

                // Per-step increment, as in LinearInterpolator. For anchors (0, 10) and (4, 18) it
                // is 2.
                float off = (baseInt1 - baseInt0) / tempInt;

                // Writes the segment's start value at position loops, which lines up with
                // baseIndex0 under the index-0 precondition above.
                arrayNewInt[loops] = baseInt0;
                loops += 1;
                // Fills positions baseIndex0 + 1 to baseIndex1 − 1 from the slot before each one.
                // Each pass also moves loops forward, so after a segment loops has grown by
                // tempInt, landing on the next anchor's index.
                for (int j = 1; j < tempInt; j++)
                {
                    // Continuing the example, positions 1, 2 and 3 get 12, 14 and 16, each from
                    // its predecessor plus the step.
                    arrayNewInt[j + baseIndex0] = arrayNewInt[j + baseIndex0 - 1] + off;
                    loops += 1;
                }
            }
            // The last anchor's value goes at position loops, which equals its index after the
            // segment walk. An empty input makes upperLimit − 1 equal −1 and this read throws; a
            // single point lands at position 0 whatever its index.
            arrayNewInt[loops] = arrayBaseInt[upperLimit - 1];

            // Collects filled positions in index order, so the output has the same layout as
            // LinearInterpolator's when the anchors start at 0 with no repeats.
            for (int i = 0; i < arrayNewInt.Count(); i++)
            {
                // Only written positions are kept; untouched positions still hold the sentinel.
                if (arrayNewInt[i] != int.MinValue)
                {
                    floatList.Add(new Tuple<int, float>(i, arrayNewInt[i]));
                }
            }
            return floatList;
        }

        /// <summary>
        /// This function is a developer tool that will calculate the baseline with both baseline algorithms and interpolate it with both interpolators, then do the following:
        /// 1) Compare the lengths of the two baselines and alert the developer with a message box if the lengths do not match.
        /// 2) Compare the intensities of the two baselines and print to console if the elements do not match.
        /// 3) Compare the lengths of the two interpolations and alert the developer with a message box if the lengths do not match.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static List<Tuple<int, float>> BaselineComparison(List<float> input, int width)
        {
            // Anchor points from the list-based method, also returned at the end.
            var mikeBaseline = CalculateBaselinePoints(input, width);
            // The same anchors from the array-based method, which differs only in its starting
            // minimum and no-sample handling.
            var alanBaseline = AlanBaseline(input, width);

            // Values are compared pairwise only when both lists have the same number of points;
            // indices are not compared.
            if (mikeBaseline.Count == alanBaseline.Count)
            {
                for (int i = 0; i < mikeBaseline.Count; i++)
                {
                    // Exact float equality. Both methods copy the same input samples, so a
                    // mismatch shows up only where one method chose a different point.
                    if (mikeBaseline[i].Item2 != alanBaseline[i].Item2)
                    {
                        // Each differing value pair is printed on one console line, list-based
                        // value first.
                        Console.WriteLine(mikeBaseline[i].Item2 + "  !=  " + alanBaseline[i].Item2);
                    }
                }
            }
            else
            {
                // Size mismatches are reported in a dialog instead of the value comparison, since
                // pairwise indexing would not line up.
                var msg = string.Format("Ward and Reed Array Sizes Do Not Match. {0} != {1}", mikeBaseline.Count, alanBaseline.Count);
                // MessageBox.Show from System.Windows blocks the calling thread until the dialog
                // is dismissed.
                MessageBox.Show(msg);
            }

            // Both interpolators receive the list-based anchors; the array-based anchors are not
            // interpolated here.
            var timBaseline = LinearInterpolator(mikeBaseline);
            // Fed the same anchors as the line above, so any length difference comes from the
            // interpolators alone.
            var alanBaseline1 = AlanInterpolator(mikeBaseline);

            // Only lengths are compared for the interpolated curves, not their values.
            if (timBaseline.Count != alanBaseline1.Count)
            {
                var msg = string.Format("WardInterp and ReedInterp Array Sizes Do Not Match. {0} != {1}", timBaseline.Count, alanBaseline1.Count);
                MessageBox.Show(msg);
            }
            // Returns the list-based anchor points, not an interpolated curve.
            return mikeBaseline;
        }
    }
}
