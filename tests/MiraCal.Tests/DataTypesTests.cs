/*
 * Checks three low-level rules. OperatingProcedure.Copy must give an independent copy that keeps
 * the original's Guid and version, and SpectrumItem must survive a JSON round trip. GlobalDateTime
 * must convert between a UTC DateTime and Unix seconds in both directions.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;

namespace MiraCal.Tests
{
    /// <summary>
    /// Rules of the lowest parts (Common, DataTypes) that the jobs rest on.
    /// </summary>
    [TestFixture]
    public class DataTypesTests
    {
        [Test]
        public void OperatingProcedureCopyIsDeep()
        {
            var original = new OperatingProcedure { Name = "Ethanol", Version = 3 };
            original.Models = new List<Models> { new Models(new Pearson()) };
            var copy = new OperatingProcedure();
            copy.Copy(original);

            // Renaming the copy and clearing its models must leave the original untouched, while
            // both keep the same Guid.
            copy.Name = "Changed";
            copy.Models.Clear();

            Assert.AreEqual("Ethanol", original.Name);
            Assert.AreEqual(1, original.Models.Count);
            Assert.AreEqual(original.Guid, copy.Guid);
            Assert.AreEqual(3, copy.Version);
        }

        [Test]
        public void SpectrumItemSurvivesJsonRoundTrip()
        {
            var item = new SpectrumItem { Name = "Sample 1", Intensities = new List<float> { 1.5f, 2.5f, 3.5f }, IntTime = 250 };
            var back = JsonTools.Deserialize<SpectrumItem>(JsonTools.Serialize(item));

            Assert.AreEqual(item.Name, back.Name);
            CollectionAssert.AreEqual(item.Intensities, back.Intensities);
            Assert.AreEqual(item.IntTime, back.IntTime);
        }

        [Test]
        public void GlobalDateTimeConvertsToAndFromUnixTime()
        {
            var utc = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var time = new GlobalDateTime(utc);

            // UnixTime must equal the seconds that DateTimeOffset computes for the same UTC
            // instant.
            Assert.AreEqual(new DateTimeOffset(utc).ToUnixTimeSeconds(), time.UnixTime);
            Assert.IsTrue(time.Equals(utc));
            // Building from Unix seconds and converting back must return the same UTC instant.
            Assert.AreEqual(utc, new GlobalDateTime(time.UnixTime).ToDateTime().UtcDateTime);
        }
    }
}
