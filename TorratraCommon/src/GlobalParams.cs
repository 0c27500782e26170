using Microsoft.Win32;
using System;
using System.Text;

namespace Torratra.Common
{
	/// <summary>
	/// Static class to control global variables and hold methods that are using throughout the applications
	/// </summary>
	public static class GlobalParams
	{
		public static Version SoftwareVersion { get; set; }

		public static string BetaVersion { get; set; }

		public static string CustomVersion { get; set; }

		public static string Culture { get; set; }

		public static string VersionText
		{
			get
			{
				// ToString(3) needs a build component and throws for two-part versions such as the
				// 0.0 default. For example, 1.2.3 with BetaVersion "4" gives "1.2.3 Beta 4".
				var version = new StringBuilder(SoftwareVersion.ToString(3));

				if (!String.IsNullOrEmpty(BetaVersion))
				{
					version.AppendFormat($" Beta {BetaVersion}");
				}

				if (!String.IsNullOrEmpty(CustomVersion))
				{
					version.AppendFormat($" Custom {CustomVersion}");
				}

				return version.ToString();
			}
		}

		/// <summary>
		/// Check if Velvivel product is in useloc
		/// Set global parameters before application load so they can be used through out
		/// the entire application
		/// </summary>
		public static bool IsVelvivel { get; set; }

		private static bool _isCompliance;

		/// <summary>
		/// Compliance is the only product that uses a database
		/// </summary>
		public static bool IsCompliance
		{
			get { return _isCompliance; }
			set
			{
				_isCompliance = value;
				// Setting false leaves UseDatabase as it was, so turning compliance off doesn't
				// turn the database off.
				if (_isCompliance)
				{
					UseDatabase = true;
				}
			}
		}

		public static bool UseDatabase { get; set; }

		public static string DateTimeString { get; set; }

		static GlobalParams()
		{
			SoftwareVersion = new Version(0, 0);
			CustomVersion = string.Empty;
			BetaVersion = string.Empty;
			Culture = string.Empty;
			IsVelvivel = false;
			IsCompliance = false;
			DateTimeString = string.Empty;
		}

		/// <summary>
		/// Returns .Net version as decimal from registry
		/// </summary>
		/// <returns> .Net version</returns>
		public static Version Get45Or451FromRegistry()
		{
			var version = new Version();
			// Reads the 32-bit registry view. A missing key yields an empty Version (0.0).
			using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
			{
				if (ndpKey != null)
				{
					version = CheckFor45DotVersion((int)ndpKey.GetValue("Release"));
				}
			}
			return version;
		}

		// Checking the version using >= will enable forward compatibility.
		private static Version CheckFor45DotVersion(int releaseKey)
		{
			Version version = new Version();
			// The checks run in ascending order and each overwrites the last, so the highest
			// threshold met wins. Below all of them the result is 0.0.
			if (releaseKey >= 378389)
			{
				version = new Version(4, 5);
			}
			if (releaseKey >= 378675)
			{
				version = new Version(4, 5, 1);
			}
			if (releaseKey >= 379893)
			{
				version = new Version(4, 5, 2);
			}

			if (releaseKey >= 393295)
			{
				version = new Version(4, 6);
			}
			return version;
		}
	}
}
