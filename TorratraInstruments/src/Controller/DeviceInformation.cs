/*
 * Holds the technical information a spectrometer reports, serialized with Json.NET. The
 * parameterless constructor is marked as Json.NET's constructor and gives every property except
 * Bpr a default value. Properties absent from the JSON therefore keep those defaults rather than
 * null. Two read-only properties render the version objects as text and are left out of JSON.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torratra.DataTypes;

#endregion Using Directives

namespace Torratra.Instruments.Controller
{
	/// <summary>
	/// Техническая информация от спектрометра
	/// </summary>
    [JsonObject]
	public class DeviceInformation
	{
        #region Constructors

        /// <summary>
        /// Technical information about device
        /// </summary>
        [JsonConstructor]
        public DeviceInformation()
        {
            Type = DeviceType.Unknown;
            SerialNumber = string.Empty;
            Model = string.Empty;
            // A parameterless Version prints as "0.0", so MqxFoxCreekVersion and
            // VcommNorthForkVersion read "0.0" until real versions are assigned.
            MqxVersion = new Version();
            A5Version = new Version();
            LinuxVersion = string.Empty;
            Wavelength = string.Empty;
            // The chained assignment sets both range bounds to 0.
            LowerRange = UpperRange = 0;
            LaserClass = string.Empty;
            CorrThreshold = string.Empty;
            FactoryMode = string.Empty;
            CalParameters = string.Empty;
            DeviceDateTime = string.Empty;
            InterlockStatus = false;
            RasterPower = 0;
            RasterType = string.Empty;
            // The power count defaults to 1, while the DAC list starts empty.
            LaserpwrCount = 1;
            LaserpwrDacs = new List<double>();
            LdTemp = 0;
            AutoSave = false;
            CalibrationType = string.Empty;
        }

        #endregion Constructors

		public DeviceType Type { get; set; }
		public string SerialNumber { get; set; }
		public string Model { get; set; }
		public Version MqxVersion { get; set; }
		public Version A5Version { get; set; }
	    public string LinuxVersion { get; set; }
		public string Wavelength { get; set; }
		public int LowerRange { get; set; }
		public int UpperRange { get; set; }
		public string LaserClass { get; set; }
		public string CorrThreshold { get; set; }
		public string FactoryMode { get; set; }
		public string CalParameters { get; set; }
		public string DeviceDateTime { get; set; }
		public bool InterlockStatus { get; set; }
		/// <summary>
		/// Bpr is not set in the constructor, so it stays null unless the JSON or a caller supplies
		/// it.
		/// </summary>
		public string[] Bpr { get; set; }
		public int RasterPower { get; set; }
		public string RasterType { get; set; }
        public int LaserpwrCount { get; set; }
        public List<double> LaserpwrDacs { get; set; }
        public double LdTemp { get; set; }
        public bool AutoSave { get; set; }
        public string CalibrationType { get; set; }

        /// <summary>
        /// MqxVersion as text, under the firmware component's name.
        /// </summary>
        [JsonIgnore]
        public string MqxFoxCreekVersion => MqxVersion.ToString();

        /// <summary>
        /// A5Version (VCOMM) as text, under the firmware component's name.
        /// </summary>
        [JsonIgnore]
        public string VcommNorthForkVersion => A5Version.ToString();
	}
}
