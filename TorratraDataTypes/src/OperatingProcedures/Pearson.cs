/*
 * Holds the settings of one matching model: score threshold, number of top matches, region of
 * interest, libraries to search and expected top match. The first two constructors set the same
 * defaults and differ only in the name. The four-argument constructor passes on to the full one
 * with no libraries and an empty expected match. ResultsToDisplay is a second name for
 * TopMatchReturnCount, with no storage of its own. Copy overwrites the settings from another
 * Pearson.
 */
using Torratra.Common;
using System.Collections.Generic;

namespace Torratra.DataTypes.OperatingProcedures
{
    using Library = Torratra.DataTypes.Library.Library;

    [System.Serializable]
    public class Pearson : BaseModel
    {
        public Pearson()
        {
            Threshold = 0.85;
            TopMatchReturnCount = 3;
            RegionOfInterest = null;
            LibrariesToSearch = null;
            ExpectedTopMatch = string.Empty;
            // Name is not declared in this class, so it comes from BaseModel.
            Name = "Pearson";
        }

        public Pearson(string name)
        {
            Threshold = 0.85;
            TopMatchReturnCount = 3;
            RegionOfInterest = null;
            LibrariesToSearch = null;
            ExpectedTopMatch = string.Empty;
            Name = name;
        }
        /// <summary>
        /// Settings as edited on screen; no libraries to search and no expected top match.
        /// </summary>
        public Pearson(string name, double threshold, int resultsToDisplay, Region regionOfInterest)
            : this(name, threshold, resultsToDisplay, regionOfInterest, null, string.Empty)
        {
        }

        /// <summary>
        /// The region and the library list are stored by reference, not copied.
        /// </summary>
        public Pearson(string name, double threshold, int topMatchReturnCount, Region regionOfInterest, List<Library> librariesToSearch, string expectedTopMatch)
        {
            Threshold = threshold;
            TopMatchReturnCount = topMatchReturnCount;
            RegionOfInterest = regionOfInterest;
            LibrariesToSearch = librariesToSearch;
            ExpectedTopMatch = expectedTopMatch;
            Name = name;
        }

        public double Threshold { get; set; }

        public int TopMatchReturnCount { get; set; }

        /// <summary>
        /// The number of top matches shown; the same value as TopMatchReturnCount.
        /// </summary>
        public int ResultsToDisplay
        {
            get { return TopMatchReturnCount; }
            // Writing ResultsToDisplay changes TopMatchReturnCount. For example, setting it to 5
            // makes TopMatchReturnCount read back as 5.
            set { TopMatchReturnCount = value; }
        }

        public Region RegionOfInterest { get; set; }

        public List<Library> LibrariesToSearch { get; set; }

        public string ExpectedTopMatch { get; set; }


        public override string ToString()
        {
            return Name;
        }

        public void Copy(Pearson oldPearson)
        {
            Threshold = oldPearson.Threshold.CloneObject();
            TopMatchReturnCount = oldPearson.TopMatchReturnCount.CloneObject();
            // A null source region skips the assignment, so the target keeps whatever region it
            // had. For example, a target region of (100, 200) survives Copy from a source with no
            // region.
            if (oldPearson.RegionOfInterest != null)
            {
                RegionOfInterest = oldPearson.RegionOfInterest.CloneObject();
            }
            // The same rule holds for the library list: a null source leaves the target's list in
            // place.
            if (oldPearson.LibrariesToSearch != null)
            {
                LibrariesToSearch = oldPearson.LibrariesToSearch.CloneObject();
            }
            // ExpectedTopMatch and Name have no null guard, unlike the two fields above.
            ExpectedTopMatch = oldPearson.ExpectedTopMatch.CloneObject();
            Name = oldPearson.Name.CloneObject();

        }

    }

}
