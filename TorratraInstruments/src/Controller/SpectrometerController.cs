/*
 * Talks to a spectrometer through a device object and its command session. It turns text replies
 * into DeviceInformation, DeviceVoltages, calibration peaks, tip data and EEPROM bytes, and it
 * sends setting commands back. Most public calls raise DeviceBusy with true before the device
 * traffic and with false after it, and store failures in LastError, whose setter raises
 * DeviceError only when the error code changes. LoadInformation runs a chain of readers that stops
 * at the first failure and records the device type, which LoadVoltages needs before it will read
 * anything. BuildDeviceInformation gathers a wider set of settings, and RestoreDeviceInformation
 * writes them back in a fixed order, stopping at the first rejected command.
 */
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Instruments.Connections;
using Torratra.Instruments.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace Torratra.Instruments.Controller
{
	public class SpectrometerController
	{
		/// <summary>
		/// Every query and setting goes through this device, either through its named properties or
		/// through its Session with the quick timeout.
		/// </summary>
		private Torratra.Instruments.Devices.Linux _device;
		/// <summary>
		/// Type recorded by the last LoadInformation; it starts as Unknown. LoadVoltages returns
		/// null while it is Unknown, and the voltage parsers use it to choose which reply lines to
		/// read.
		/// </summary>
		private Torratra.DataTypes.DeviceType _type;
		/// <summary>
		/// FloatParse always parses with this en-US culture, so replies with a dot as the decimal
		/// separator parse the same on any machine.
		/// </summary>
		private readonly CultureInfo _culture;
		/// <summary>
		/// Holds the last error code seen, so the LastError setter can tell whether a new value is
		/// a change.
		/// </summary>
		private ERR _lastError;
		private const string _logger = "Torratra.Instruments.Devices.Spectrometer";

		/// <summary>
		/// Each constructor call overwrites this, so it refers to the most recently created
		/// controller.
		/// </summary>
		public static SpectrometerController Current
		{
			get;
			internal set;
		}

		public event EventHandler<DeviceStatusEventArgs> DeviceBusy;

		public event EventHandler<DeviceStatusEventArgs> DeviceError;

		/// <summary>
		/// Callers pair a true call before device traffic with a false call after it, so listeners
		/// can show a busy state for that span.
		/// </summary>
		private void FireDeviceBusy(bool isBusy)
		{
			if (this.DeviceBusy != null)
			{
				this.DeviceBusy(this, new DeviceStatusEventArgs(isBusy));
			}
		}

		private void FireDeviceError(ERR error)
		{
			if (this.DeviceError != null)
			{
				this.DeviceError(this, new DeviceStatusEventArgs(error));
			}
		}

		public ERR LastError
		{
			get
			{
				return this._lastError;
			}
			// The value is stored and DeviceError is raised only when the code differs from the
			// stored one. The same error repeated fires once, and a change from an error back to a
			// no-error value also fires, carrying the no-error value.
			private set
			{
				if (this._lastError.ErrorCode != value.ErrorCode)
				{
					this._lastError = value;
					this.FireDeviceError(this._lastError);
				}
			}
		}

		public SpectrometerController(Linux device)
		{
			this._device = device;
			// Starts with a no-error value, so the first real error counts as a change and raises
			// DeviceError.
			this._lastError = new ERR(false);
			SpectrometerController.Current = this;
			this._type = DeviceType.Unknown;
			this._culture = new CultureInfo("en-Us");
		}

		/// <summary>
		/// Clears LastError, then reads serial, model, versions, optics, date, interlock and status
		/// in that order. The || chain short-circuits, so the first failing reader skips the rest
		/// and the partly filled result is replaced by a fresh DeviceInformation. _type then comes
		/// from whatever is returned, so a failed load resets it to the type of a fresh
		/// DeviceInformation.
		/// </summary>
		public DeviceInformation LoadInformation()
		{
			DeviceInformation deviceInformation = new DeviceInformation();
			this.LastError = new ERR(false);
			this.FireDeviceBusy(true);
			if (!this.DeviceSerialNumber(deviceInformation) || !this.ModelName(deviceInformation) || !this.Versions(deviceInformation) || !this.Optics(deviceInformation) || !this.DeviceDateTime(deviceInformation) || !this.CheckInterlock(deviceInformation) || !this.CheckStatus(deviceInformation))
			{
				deviceInformation = new DeviceInformation();
			}
			this._type = deviceInformation.Type;
			this.FireDeviceBusy(false);
			return deviceInformation;
		}

		/// <summary>
		/// Returns null until LoadInformation has found a type. Otherwise it reads the common
		/// voltages with the laser cycled, then one extra set: the M2 routine for M2 and the CBEx
		/// routine for every other type. The extra set is read only if the common read succeeded.
		/// </summary>
		public DeviceVoltages LoadVoltages()
		{
			DeviceVoltages deviceVoltage = null;
			if (this._type != DeviceType.Unknown)
			{
				deviceVoltage = new DeviceVoltages();
				this.LastError = new ERR(false);
				this.FireDeviceBusy(true);
				if (this.LoadVoltages(deviceVoltage))
				{
					if (this._type != DeviceType.M2)
					{
						this.LoadVoltagesCBEx(deviceVoltage);
					}
					else
					{
						this.LoadVoltagesM2(deviceVoltage);
					}
				}
				this.FireDeviceBusy(false);
			}
			return deviceVoltage;
		}

		/// <summary>
		/// The interlock reply; a reply containing UNSAFE, in any case, means the interlock is
		/// open. A read error is stored in LastError.
		/// </summary>
		public StringResponse CheckInterlock()
		{
			this.FireDeviceBusy(true);
			StringResponse deviceInterlock = this._device.DeviceInterlock;
			this.FireDeviceBusy(false);
			if (deviceInterlock.Error.IsAnError)
			{
				this.LastError = deviceInterlock.Error;
			}
			return deviceInterlock;
		}

		/// <summary>
		/// Reads the two characters at positions 19 and 20 of the raster reply as an integer. For
		/// example, a reply with "07" there gives RasterPower 7 and true. A reply shorter than 21
		/// characters leaves RasterPower unchanged and returns false. Two characters that are not a
		/// number set RasterPower to 42 and also return false.
		/// </summary>
		public bool RasterPower(DeviceInformation di)
		{
			bool flag = false;
			this.FireDeviceBusy(true);
			string response = this._device.Session.StandardTerminated("raster", this._device.QuickTimeout).Response;
			if (response.Length >= 21)
			{
				int num = 0;
				if (int.TryParse(response.Substring(19, 2), out num))
				{
					flag = true;
					di.RasterPower = num;
				}
				else
				{
					di.RasterPower = 42;
				}
			}
			this.FireDeviceBusy(false);
			return flag;
		}

		public bool RasterType(DeviceInformation di)
		{
			bool flag = false;
			di.RasterType = string.Empty;
			string response = this._device.Session.StandardTerminated("raster type", this._device.QuickTimeout).Response;
			// STEPPER is checked after DC, so a reply that contains both ends as STEPPER. A reply
			// with neither leaves the empty string and returns false.
			if (response.Contains("DC"))
			{
				di.RasterType = "DC";
				flag = true;
			}
			if (response.Contains("STEPPER"))
			{
				di.RasterType = "STEPPER";
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// The count is stored only when the reply parses and is above 1; otherwise it is 1. The
		/// return value reflects only the parse, so a reply of "1" returns true with count 1, and a
		/// non-number returns false with count 1.
		/// </summary>
		public bool LaserpwrCount(DeviceInformation di)
		{
			int num = 0;
			bool flag = int.TryParse(this._device.Session.StandardTerminated("has laserpwrs", this._device.QuickTimeout).Response, out num);
			if (flag && num > 1)
			{
				di.LaserpwrCount = num;
				return flag;
			}
			di.LaserpwrCount = 1;
			return flag;
		}

		/// <summary>
		/// Values are appended to di.LaserpwrDacs, so a DeviceInformation that already holds values
		/// ends up with extra entries and the count check below fails.
		/// </summary>
		public bool LaserpwrDacs(DeviceInformation di)
		{
			bool flag = true;
			if (di.LaserpwrCount > 1)
			{
				List<string> tokensFromCarriageReturn = StringTools.GetTokensFromCarriageReturn(this._device.Session.StandardTerminated("laserpwr levels show", this._device.QuickTimeout).Response);
				if (tokensFromCarriageReturn.Any<string>())
				{
					// The first line of the levels reply is dropped as a header. Each remaining
					// line loses its first three characters, and the rest must parse as a double;
					// lines that don't parse are skipped without failing here.
					tokensFromCarriageReturn.RemoveAt(0);
					foreach (string tokensFromCarriageReturn1 in tokensFromCarriageReturn)
					{
						double num = 0;
						if (!double.TryParse(tokensFromCarriageReturn1.Remove(0, 3), out num))
						{
							continue;
						}
						di.LaserpwrDacs.Add(num);
					}
				}
				// Success needs exactly one parsed value per reported level. For example, a count
				// of 3 with only 2 lines that parse returns false.
				if (di.LaserpwrCount != di.LaserpwrDacs.Count)
				{
					flag = false;
				}
			}
			else
			{
				// With a single level, three digits at positions 29 to 31 of the laserpwr reply
				// are the only value. This branch returns true even when nothing was added.
				string response = this._device.Session.StandardTerminated("laserpwr", this._device.QuickTimeout).Response;
				int num1 = 0;
				if (response.Length >= 32 && int.TryParse(response.Substring(29, 3), out num1))
				{
					di.LaserpwrDacs.Add((double)num1);
				}
			}
			return flag;
		}

		public bool AutoSave(DeviceInformation di)
		{
			StringResponse stringResponse = this._device.Session.StandardTerminated("status save", this._device.QuickTimeout);
			// The result reflects only the transport error; AutoSave is true whenever the reply
			// contains ON.
			bool succeeded = !stringResponse.Error.IsAnError;
			di.AutoSave = stringResponse.Response.Contains("ON");
			return succeeded;
		}

		public bool CalibrationType(DeviceInformation di)
		{
			StringResponse stringResponse = this._device.Session.StandardTerminated("cal", this._device.QuickTimeout);
			bool succeeded = !stringResponse.Error.IsAnError;
			// Any reply without ABS, including the empty reply of a failed read, is recorded as
			// TA.
			di.CalibrationType = stringResponse.Response.Contains("ABS") ? "ABS" : "TA";
			return succeeded;
		}

		public bool LdTemp(DeviceInformation di)
		{
			StringResponse stringResponse = this._device.Session.StandardTerminated("ldtemp", this._device.QuickTimeout);
			bool succeeded = !stringResponse.Error.IsAnError;
			// Parses the four characters starting at position 14 as the temperature. A reply under
			// 17 characters returns false. Text there that does not parse leaves LdTemp unchanged
			// but keeps the transport result.
			if (stringResponse.Response.Length >= 17)
			{
				double num = 0;
				if (double.TryParse(stringResponse.Response.Substring(14, 4), out num))
				{
					di.LdTemp = num;
				}
			}
			else
			{
				succeeded = false;
			}
			return succeeded;
		}

		public bool Bpr(DeviceInformation di)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated("bpr", this._device.QuickTimeout);
			di.Bpr = StringTools.SplitByWhiteSpace(stringResponse.Response);
			this.FireDeviceBusy(false);
			// The tokens are stored whatever happens, but success needs no transport error and
			// exactly ten whitespace-separated tokens.
			return !stringResponse.Error.IsAnError && di.Bpr.Count<string>() == 10;
		}

		/// <summary>
		/// settingsReport heads the report "Settings Report" instead of "QC Report".
		/// </summary>
		public string BuildQCReport(bool settingsReport = false)
		{
			this.FireDeviceBusy(true);
			StringBuilder stringBuilder = new StringBuilder();
			// ModelText and SerialNumber each send their own query for the heading and may set
			// LastError; a failed query leaves an empty field in the heading.
			stringBuilder.AppendFormat("{0} {1} {2} {3} {4}", new object[] { settingsReport ? "Settings Report" : "QC Report", this.ModelText, this.SerialNumber, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString() });
			stringBuilder.AppendLine();
			// Each entry sends its title as a command and appends the reply under that title. A
			// failed command adds only a blank line, so one bad command doesn't stop the report.
			this.QCString("id", stringBuilder);
			this.QCString("status", stringBuilder);
			this.QCString("itemp", stringBuilder);
			this.QCString("ldtemp", stringBuilder);
			this.QCString("cooling", stringBuilder);
			this.QCString("fan", stringBuilder);
			this.QCString("has all", stringBuilder);
			this.QCString("raster", stringBuilder);
			this.QCString("shutter", stringBuilder);
			this.QCString("laserpwr", stringBuilder);
			this.QCString("laserpwr levels show", stringBuilder);
			this.QCString("int_time", stringBuilder);
			this.QCString("a5version", stringBuilder);
			this.QCString("software firmware", stringBuilder);
			this.QCString("cal", stringBuilder);
			this.QCString("bpr", stringBuilder);
			this.QCString("ad_read", stringBuilder);
			this.FireDeviceBusy(false);
			return stringBuilder.ToString();
		}

		public string SerialNumber
		{
			get
			{
				// Returns the empty string on a failed read and stores the error; a success does
				// not clear an older LastError.
				string empty = string.Empty;
				StringResponse deviceSerialNumber = this._device.DeviceSerialNumber;
				if (deviceSerialNumber.Error.IsAnError)
				{
					this.LastError = deviceSerialNumber.Error;
				}
				else
				{
					empty = deviceSerialNumber.Response;
				}
				return empty;
			}
		}

		public string ModelText
		{
			get
			{
				string empty = string.Empty;
				StringResponse modelName = this._device.ModelName;
				if (modelName.Error.IsAnError)
				{
					this.LastError = modelName.Error;
				}
				else
				{
					empty = modelName.Response;
				}
				return empty;
			}
		}

		public bool SetLaserClass(int laserClass)
		{
			this.FireDeviceBusy(true);
			// The outcome is only returned as a bool; LastError is not updated here.
			StringResponse stringResponse = this._device.SetLaserClass(laserClass);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		public CalibrationInformation VerifyCalibration()
		{
			CalibrationInformation calibrationInformation = null;
			this.FireDeviceBusy(true);
			StringResponse deviceCalValidate = this._device.DeviceCalValidate;
			if (!deviceCalValidate.Error.IsAnError)
			{
				calibrationInformation = new CalibrationInformation();
				// Empty entries from the CR/LF split are dropped, and the first non-empty line is
				// skipped as a header.
				foreach (string list in (
					from i in deviceCalValidate.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>().Skip<string>(1))
				{
					List<string> list1 = (
						from n in list.Split(new char[] { ' ' })
						where !string.IsNullOrEmpty(n)
						select n).ToList<string>();
					// Only lines that split into exactly seven space-separated tokens become
					// peaks. For example, "peak 1: 1001.5 ideal 1001.4 (delta -0.1)" gives Found
					// 1001.5, Ideal 1001.4 and Delta 0.1, with the closing parenthesis trimmed and
					// the sign dropped.
					if (list1.Count != 7)
					{
						continue;
					}
					CalibrationInformation.CalibrationPeak calibrationPeak = new CalibrationInformation.CalibrationPeak()
					{
						Found = this.FloatParse(list1[2])
					};
					calibrationPeak.Ideal = this.FloatParse(list1[4]);
					calibrationPeak.Delta = Math.Abs(this.FloatParse(list1[6].TrimEnd(new char[] { ')' })));
					calibrationInformation.Peaks.Add(calibrationPeak);
				}
			}
			this.FireDeviceBusy(false);
			// Assigned even on success, so a good read clears an earlier error and fires
			// DeviceError if the code changes.
			this.LastError = deviceCalValidate.Error;
			// A failed read and a reply with no matching peak line both return null, so callers
			// need not check for an empty list.
			return (calibrationInformation == null || !calibrationInformation.Peaks.Any<CalibrationInformation.CalibrationPeak>() ? null : calibrationInformation);
		}

		public bool SetSerialNumber(string serial)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.SetSerial(serial);
			this.FireDeviceBusy(false);
			// The reply's error always replaces LastError, including the no-error value after a
			// success.
			this.LastError = stringResponse.Error;
			return !stringResponse.Error.IsAnError;
		}

		public bool UploadLibrary(string filename)
		{
			bool flag = false;
			// Uses the fixed working folder c:\ziptemp. An existing folder is deleted with its
			// contents, and ZipFile.ExtractToDirectory creates it again.
			if (!Directory.Exists("c:\\ziptemp"))
			{
				Directory.CreateDirectory("c:\\ziptemp");
			}
			else
			{
				Directory.Delete("c:\\ziptemp", true);
			}
			ZipFile.ExtractToDirectory(filename, "c:\\ziptemp");
			// The archive must hold a folder named after the zip file without its extension; its
			// files are listed there.
			IEnumerable<string> strs = Directory.EnumerateFiles(string.Concat("c:\\ziptemp\\", Path.GetFileNameWithoutExtension(filename)));
			IList<string> list = strs as IList<string> ?? strs.ToList<string>();
			// Only two or three files are uploaded; any other count returns false without
			// contacting the device.
			if (list.Count<string>() > 3 || list.Count<string>() < 2)
			{
				flag = false;
			}
			else
			{
				flag = !this._device.UploadEncryptedLibrary(list).IsAnError;
			}
			// The working folder is emptied and removed after the upload attempt, whatever the
			// upload returned.
			DirectoryInfo directoryInfo = new DirectoryInfo("c:\\ziptemp");
			FileInfo[] files = directoryInfo.GetFiles();
			for (int i = 0; i < (int)files.Length; i++)
			{
				files[i].Delete();
			}
			foreach (DirectoryInfo directory in directoryInfo.GetDirectories())
			{
				directory.Delete(true);
			}
			Directory.Delete("c:\\ziptemp", true);
			return flag;
		}

		public bool UploadAccessFile(string filename)
		{
			bool flag = false;
			// A missing file returns false without contacting the device; otherwise the whole file
			// goes to the device as one byte array.
			if (File.Exists(filename))
			{
				byte[] numArray = File.ReadAllBytes(filename);
				flag = !this._device.UploadAccessFile(numArray).IsAnError;
			}
			return flag;
		}

		private bool DeviceSerialNumber(DeviceInformation device)
		{
			device.SerialNumber = this.SerialNumber;
			// Success is judged from LastError, which SerialNumber sets only on failure. It relies
			// on LoadInformation having cleared LastError first; called from
			// BuildDeviceInformation, an older error would also read as failure.
			return !this.LastError.IsAnError;
		}

		private bool ModelName(DeviceInformation device)
		{
			StringResponse modelName = this._device.ModelName;
			if (modelName.Error.IsAnError)
			{
				this.LastError = modelName.Error;
			}
			else
			{
				device.Model = modelName.Response;
				// The reply is matched against fixed model names ignoring case. A name that
				// matches none leaves device.Type as it was, and the method still returns true.
				if (device.Model.Equals("CBEx", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.CBEx;
				}
				else if (device.Model.Equals("Mira M-1", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.M1;
				}
				else if (device.Model.Equals("Mira M-2", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.M2;
				}
				else if (device.Model.Equals("Mira M-3", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.M3;
				}
				else if (device.Model.Equals("Mira M-4", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.M4;
				}
				else if (device.Model.Equals("IDRaman mini", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.IDRaman;
				}
				else if (device.Model.Equals("Handy Ram", StringComparison.InvariantCultureIgnoreCase))
				{
					device.Type = DeviceType.FFI;
				}
			}
			return !modelName.Error.IsAnError;
		}

		private static string TrimVersion(string version)
		{//Need to hack around unicode chars...
			// Keeps only digits and dots, so "v1.2.3\r" becomes "1.2.3". System.Version then needs
			// two to four dot-separated numbers and throws otherwise.
			return new string(
				version.ToCharArray().Where((char n) => (char.IsDigit(n)) || n.Equals('.'))
				.ToArray<char>()
				);
		}

		/// <summary>
		/// Success depends only on the first version read. If the second read fails, the Linux
		/// version is skipped and that error is not stored.
		/// </summary>
		public bool Versions(DeviceInformation di)
		{
			bool succeeded = false;
			StringResponse versionReply = this._device.MqxVersion;
			if (versionReply.Error.IsAnError)
			{
				this.LastError = versionReply.Error;
			}
			else
			{
				succeeded = true;
				di.MqxVersion = new System.Version(TrimVersion(versionReply.Response));
				versionReply = this._device.VcommVersion;
				if (!versionReply.Error.IsAnError)
				{
					di.A5Version = new System.Version(TrimVersion(versionReply.Response));
					versionReply = this._device.LinuxVersion;
					di.LinuxVersion = versionReply.Response;
				}
			}
			return succeeded;
		}

		/// <summary>
		/// Four reads run in a chain, each only if the one before succeeded. The return value comes
		/// from the last read attempted, so it is false exactly when one of them failed.
		/// </summary>
		private bool Optics(DeviceInformation device)
		{
			StringResponse hasWavelength = this._device.HasWavelength;
			if (hasWavelength.Error.IsAnError)
			{
				this.LastError = hasWavelength.Error;
			}
			else
			{
				device.Wavelength = hasWavelength.Response;
				hasWavelength = this._device.DeviceLaserPower;
				if (hasWavelength.Error.IsAnError)
				{
					this.LastError = hasWavelength.Error;
				}
				else
				{
					// The class is "3B" when the laser power reply contains 3B, otherwise "1".
					device.LaserClass = (!hasWavelength.Response.Contains("3B") ? "1" : "3B");
					hasWavelength = this._device.HasRange;
					if (hasWavelength.Error.IsAnError)
					{
						this.LastError = hasWavelength.Error;
					}
					else
					{
						// The range reply is read as two four-digit fields. For example,
						// "02003200" gives LowerRange 200 and UpperRange 3200. int.Parse throws if
						// either field is not all digits.
						device.LowerRange = int.Parse(hasWavelength.Response.Substring(0, 4));
						device.UpperRange = int.Parse(hasWavelength.Response.Substring(4, 4));
						hasWavelength = this._device.DeviceParams;
						if (hasWavelength.Error.IsAnError)
						{
							this.LastError = hasWavelength.Error;
						}
						else
						{
							device.CalParameters = hasWavelength.Response;
						}
					}
				}
			}
			return !hasWavelength.Error.IsAnError;
		}

		private bool DeviceDateTime(DeviceInformation device)
		{
			StringResponse deviceDateTime = this._device.DeviceDateTime;
			if (deviceDateTime.Error.IsAnError)
			{
				this.LastError = deviceDateTime.Error;
			}
			else
			{
				device.DeviceDateTime = deviceDateTime.Response;
			}
			return !deviceDateTime.Error.IsAnError;
		}

		private bool CheckInterlock(DeviceInformation device)
		{
			StringResponse deviceInterlock = this.CheckInterlock();
			// On a read error the status stays false and the error is stored.
			device.InterlockStatus = !deviceInterlock.Error.IsAnError && deviceInterlock.Response.ToUpper().Contains("UNSAFE");
			// CheckInterlock sets LastError only on a read error, so this is false after a failed
			// read.
			return !this.LastError.IsAnError;
		}

		private bool CheckStatus(DeviceInformation device)
		{
			StringResponse deviceStatus = this._device.DeviceStatus;
			if (deviceStatus.Error.IsAnError)
			{
				this.LastError = deviceStatus.Error;
				return false;
			}
			List<string> list = (
				from i in deviceStatus.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
				where !string.IsNullOrEmpty(i)
				select i).ToList<string>();
			// Status parsing uses fixed positions in non-empty lines: the threshold at columns 23
			// to 26 of line four and factory mode at columns 13 and 14 of line two. Too short a
			// reply returns false.
			if (list.Count < 5 || list[4].Length < 27 || list[2].Length < 15)
			{
				return false;
			}
			device.CorrThreshold = list[4].Substring(23, 4);
			// Factory mode is "ON" only when those two columns read exactly ON; anything else
			// becomes "OFF".
			device.FactoryMode = (list[2].Substring(13, 2) == "ON" ? "ON" : "OFF");
			return true;
		}

		private void QCString(string title, StringBuilder sb)
		{
			// The title doubles as the command sent to the device.
			StringResponse stringResponse = this._device.Session.StandardTerminated(title, this._device.QuickTimeout);
			if (!stringResponse.Error.IsAnError)
			{
				sb.AppendFormat("\r\n{0}-------\r\n{1}", title, stringResponse.Response);
			}
			sb.AppendLine();
		}

		private float FloatParse(string value)
		{
			float num = 0f;
			NumberStyles numberStyle = NumberStyles.Float;
			// float.TryParse leaves zero in num when the text does not parse, so unparsable input
			// returns 0.
			float.TryParse(value, numberStyle, this._culture, out num);
			return num;
		}

		private float VoltageParse(string voltage)
		{
			float num = 0f;
			// Takes the second space-separated field. For example, "3V3: 3.31 V" gives 3.31. A
			// line with no space returns 0, and a double space yields an empty second field, which
			// also gives 0.
			string[] strArrays = voltage.Split(new char[] { ' ' });
			if ((int)strArrays.Length >= 2)
			{
				num = this.FloatParse(strArrays[1]);
			}
			return num;
		}

		private bool LoadVoltages(DeviceVoltages voltages)
		{
			// Switches the laser on and waits 500 ms before reading voltages, so the laser-on
			// value on line nine is read with the laser powered.
			StringResponse deviceLaserOn = this._device.DeviceLaserOn;
			Thread.Sleep(500);
			deviceLaserOn = this._device.DeviceVoltage;
			if (!deviceLaserOn.Error.IsAnError)
			{
				List<string> list = (
					from i in deviceLaserOn.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>();
				// Indexes count only non-empty lines of the voltage reply, because empty entries
				// from the CR/LF split are filtered out. Fewer than ten lines switches the laser
				// off and returns false.
				if (list.Count < 10)
				{
					StringResponse deviceLaserOff = this._device.DeviceLaserOff;
					return false;
				}
				voltages.V1_5 = this.VoltageParse(list[6]);
				voltages.V3_3 = this.VoltageParse(list[1]);
				if (this._type != DeviceType.M2)
				{
					voltages.Main_M1 = this.VoltageParse(list[7]);
				}
				else
				{
					voltages.V5_8 = this.VoltageParse(list[5]);
					voltages.Main_M2 = this.VoltageParse(list[7]);
				}
				// Line nine is read once with the laser on, then again 500 ms after switching it
				// off. LaserVoltageChange is true only if the on value is above 2.5 and the off
				// value is below 0.5. For example, 3.1 then 0.2 gives true, and 3.1 then 0.8 gives
				// false.
				float single = this.VoltageParse(list[9]);
				deviceLaserOn = this._device.DeviceLaserOff;
				Thread.Sleep(500);
				deviceLaserOn = this._device.DeviceVoltage;
				list = (
					from i in deviceLaserOn.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>();
				float single1 = this.VoltageParse(list[9]);
				voltages.LaserVoltageChange = (single <= 2.5 ? false : single1 < 0.5);
				deviceLaserOn = this._device.DeviceTemps;
				list = (
					from i in deviceLaserOn.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>();
				voltages.LaserTemperature = this.VoltageParse(list[1]);
				voltages.AmbientTemperature = this.VoltageParse(list[2]);
			}
			else
			{
				// The laser is still switched off after a failed voltage read, so it is not left
				// on.
				StringResponse deviceLaserOff = this._device.DeviceLaserOff;
			}
			// On the success path this error is that of the temperature read, the last reply held
			// in deviceLaserOn; on the failure path it is the first voltage read's error.
			this.LastError = deviceLaserOn.Error;
			return !deviceLaserOn.Error.IsAnError;
		}

		private bool LoadVoltagesCBEx(DeviceVoltages voltages)
		{
			StringResponse devicePowerOn = this._device.DevicePowerOn;
			Thread.Sleep(500);
			devicePowerOn = this._device.DeviceVoltage;
			if (!devicePowerOn.Error.IsAnError)
			{
				List<string> list = (
					from i in devicePowerOn.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>();
				voltages.V26 = this.VoltageParse(list[4]);
				voltages.V6 = this.VoltageParse(list[5]);
			}
			this.LastError = devicePowerOn.Error;
			return !devicePowerOn.Error.IsAnError;
		}

		private float AdReadParse(string value)
		{
			// Takes the text between the first '=' and the next 'm' and parses it. For example, "x
			// = 12034 mV" gives 12034, which LoadVoltagesM2 divides by 1000 to get 12.034 V.
			string[] strArrays = value.Split(new char[] { '=' })[1].Split(new char[] { 'm' });
			return this.FloatParse(strArrays[0].Trim());
		}

		private bool LoadVoltagesM2(DeviceVoltages voltages)
		{
			StringResponse deviceAdRead = this._device.DeviceAdRead;
			if (!deviceAdRead.Error.IsAnError)
			{
				List<string> list = (
					from i in deviceAdRead.Response.Split(new char[] { '\r', '\n' }).ToList<string>()
					where !string.IsNullOrEmpty(i)
					select i).ToList<string>();
				voltages.V12 = this.AdReadParse(list[14]) / 1000f;
				voltages.Laser_Power = this.AdReadParse(list[12]) / 1000f;
				deviceAdRead = this._device.DeviceITemp;
				// The imager temperature is the text after '=' with a trailing C removed. The
				// result and LastError reflect this second read on the success path.
				voltages.ImagerTemperature = this.FloatParse(deviceAdRead.Response.Split(new char[] { '=' })[1].TrimEnd(new char[] { 'C' }).Trim());
			}
			this.LastError = deviceAdRead.Error;
			return !deviceAdRead.Error.IsAnError;
		}

		/// <summary>
		/// Runs the readers in order and ignores each result, so whatever could be read is kept. It
		/// neither clears LastError nor updates _type. Its fields are the ones
		/// RestoreDeviceInformation writes back.
		/// </summary>
		public DeviceInformation BuildDeviceInformation()
		{
			DeviceInformation deviceInformation = new DeviceInformation();
			this.DeviceSerialNumber(deviceInformation);
			this.ModelName(deviceInformation);
			this.RasterPower(deviceInformation);
			this.RasterType(deviceInformation);
			this.LaserpwrCount(deviceInformation);
			this.LaserpwrDacs(deviceInformation);
			this.Optics(deviceInformation);
			this.Versions(deviceInformation);
			this.DeviceDateTime(deviceInformation);
			this.AutoSave(deviceInformation);
			this.CalibrationType(deviceInformation);
			this.LdTemp(deviceInformation);
			this.Bpr(deviceInformation);
			return deviceInformation;
		}

		private bool ChangeSerialNumber(string serialNumber)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("serialnum set {0} {1}", "SERIAL_SET_PASSWORD_PLACEHOLDER", serialNumber), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeRasterPower(int rasterPower)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("raster set {0}", rasterPower), this._device.QuickTimeout);
			// Both commands are sent even if the first fails; the result is true only if both
			// succeed.
			StringResponse stringResponse1 = this._device.Session.StandardTerminated("raster off", this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return (stringResponse.Error.IsAnError || stringResponse1.Error.IsAnError ? false : true);
		}

		private bool ChangeRasterType(string rasterType)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("raster type {0}", rasterType), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeLaserpwrCount(int laserpwrCount)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("has set laserpwrs {0}", laserpwrCount), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeLaserpwrDacs(List<double> laserpwrDacs)
		{
			this.FireDeviceBusy(true);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (double laserpwrDac in laserpwrDacs)
			{
				// Each value is appended with a leading space using the current culture. For
				// example, 120 and 80.5 give the command "laserpwr levels 120 80.5".
				stringBuilder.Append(string.Format(" {0}", laserpwrDac));
			}
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("laserpwr levels{0}", stringBuilder), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeLaserClass(string laserClass)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("laserpwr class {0}", laserClass), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeRange(int lowerRange, int upperRange)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("has set range {0} {1}", lowerRange, upperRange), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool ChangeWavelength(string wavelength)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("laserpwr wavelength {0}", wavelength), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		private bool CalibrationResetAndType(string calType)
		{
			this.FireDeviceBusy(true);
			// The reset and the type command are both sent, and both must succeed.
			StringResponse stringResponse = this._device.Session.StandardTerminated("cal reset", this._device.QuickTimeout);
			StringResponse stringResponse1 = this._device.Session.StandardTerminated(string.Format("cal type {0}", calType), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return (stringResponse.Error.IsAnError || stringResponse1.Error.IsAnError ? false : true);
		}

		private bool ChangeLdTemp(double ldTemp)
		{
			this.FireDeviceBusy(true);
			// The temperature is formatted with the current culture.
			StringResponse stringResponse = this._device.Session.StandardTerminated(string.Format("ldtemp save {0}", ldTemp), this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			return !stringResponse.Error.IsAnError;
		}

		public bool RestoreDeviceInformation(DeviceInformation di)
		{
			// The && chain stops at the first failed command, so the later settings are not sent.
			// Serial is written first and LdTemp last. None of these steps update LastError.
			bool result =
				ChangeSerialNumber(di.SerialNumber) &&
				ChangeRasterPower(di.RasterPower) &&
				ChangeRasterType(di.RasterType) &&
				ChangeLaserpwrCount(di.LaserpwrCount) &&
				ChangeLaserpwrDacs(di.LaserpwrDacs) &&
				ChangeLaserClass(di.LaserClass) &&
				ChangeRange(di.LowerRange, di.UpperRange) &&
				ChangeWavelength(di.Wavelength) &&
				CalibrationResetAndType(di.CalibrationType) &&
				ChangeLdTemp(di.LdTemp);
			return result;
		}

		/// <summary>
		/// Sends one command with the quick timeout, raising DeviceBusy around it; an error is
		/// stored in LastError.
		/// </summary>
		private StringResponse Send(string command)
		{
			this.FireDeviceBusy(true);
			StringResponse stringResponse = this._device.Session.StandardTerminated(command, this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			if (stringResponse.Error.IsAnError)
			{
				this.LastError = stringResponse.Error;
			}
			return stringResponse;
		}

		/// <summary>
		/// The attachment tip fitted now, from the reply "type serial title"; no tip (None) when
		/// the reply cannot be read.
		/// </summary>
		public SmartTip GetSmartTip()
		{
			SmartTip smartTip = new SmartTip() { SerialNumber = string.Empty, Title = string.Empty };
			StringResponse stringResponse = this.Send("tip");
			// Splitting into at most three parts keeps spaces in the title. For example, "2 A123
			// Vial holder" gives type 2, serial A123 and title "Vial holder".
			string[] strArrays = stringResponse.Response.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			int num = 0;
			if (!stringResponse.Error.IsAnError && strArrays.Length > 0 && int.TryParse(strArrays[0], out num))
			{
				smartTip.Type = (AttachmentTipTypes)num;
				smartTip.SerialNumber = strArrays.Length > 1 ? strArrays[1] : string.Empty;
				smartTip.Title = strArrays.Length > 2 ? strArrays[2] : string.Empty;
			}
			return smartTip;
		}

		/// <summary>
		/// Snapshot of the device kept across a firmware update.
		/// </summary>
		public DeviceInformationBase BuildDeviceInformationBase()
		{
			return new DeviceInformationBase() { DeviceEeprom = this.FactoryGet() };
		}

		/// <summary>
		/// Reads the factory EEPROM: the device answers the byte count, then sends the data after
		/// an acknowledge. Null when the read fails.
		/// </summary>
		public DeviceEeprom FactoryGet()
		{
			this.FireDeviceBusy(true);
			IntegerResponse length = this._device.Session.StandardInteger("eeprom get", this._device.QuickTimeout);
			// The data is requested only if the byte count was read, and that count is passed as
			// the length to receive.
			DataResponse data = length.Error.IsAnError ? null : this._device.Session.SendAck(length.Response, this._device.QuickTimeout);
			this.FireDeviceBusy(false);
			if (data == null || data.Error.IsAnError)
			{
				// Stores the error of whichever step failed: the count read when no data was
				// requested, otherwise the data transfer.
				this.LastError = data == null ? length.Error : data.Error;
				return null;
			}
			return new DeviceEeprom() { Data = data.Data };
		}

		/// <summary>
		/// Writes a saved EEPROM back to the device.
		/// </summary>
		public bool UploadRestoreEeprom(DeviceEeprom eeprom)
		{
			return eeprom != null && this.UpdateEeprom(eeprom.Data);
		}

		/// <summary>
		/// Writes EEPROM data to the device: the byte count first, then the data.
		/// </summary>
		public bool UpdateEeprom(byte[] data)
		{
			// Null or empty data returns false without contacting the device.
			if (data == null || data.Length == 0)
			{
				return false;
			}
			StringResponse stringResponse = this.Send(string.Format("eeprom set {0}", data.Length));
			if (!stringResponse.Error.IsAnError)
			{
				// The bytes go out only after the size header is accepted. LastError then takes
				// the transfer's error, which clears it on success.
				stringResponse = this._device.Session.SendBytes(data);
				this.LastError = stringResponse.Error;
			}
			return !stringResponse.Error.IsAnError;
		}

		public bool ResetEeprom()
		{
			return !this.Send("eeprom reset").Error.IsAnError;
		}

		/// <summary>
		/// Puts the factory settings back into the EEPROM.
		/// </summary>
		public bool FactoryEeprom()
		{
			return !this.Send("eeprom factory").Error.IsAnError;
		}

		/// <summary>
		/// Turns the device's transfer messages on or off around a long series of commands.
		/// </summary>
		public void SetTransferMessage(bool on)
		{
			// Assigned directly, so a successful switch clears an earlier error.
			this.LastError = this._device.SoftwareTransfer(on);
		}

		public StringResponse CalValidate()
		{
			this.FireDeviceBusy(true);
			// Returns the raw reply without parsing it and without touching LastError, unlike
			// VerifyCalibration.
			StringResponse deviceCalValidate = this._device.DeviceCalValidate;
			this.FireDeviceBusy(false);
			return deviceCalValidate;
		}

		/// <summary>
		/// The highest laser power level; 1 when the device does not report a count.
		/// </summary>
		public int GetLaserPwrLevels()
		{
			int num = 0;
			// For example, a reply of "4" gives 4, while "1", "0" or a non-number gives 1.
			return int.TryParse(this.Send("has laserpwrs").Response, out num) && num > 1 ? num : 1;
		}

		/// <summary>
		/// The integration time set on the device, the first number of the int_time reply; 0 when
		/// there is none.
		/// </summary>
		public double GetIntTime()
		{
			string response = this.Send("int_time").Response;
			// Skips to the first digit, then takes digits and dots. For example, "int_time: 250
			// ms" gives 250, and a reply with no digit gives an empty string, which parses to 0.
			string number = new string(response.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
			return this.FloatParse(number);
		}

		public bool CalibrateScreen()
		{
			return !this.Send("screen cal").Error.IsAnError;
		}

		public ERR YCalTune()
		{
			// Send has already stored any error in LastError; it is returned here as well.
			return this.Send("ycal tune").Error;
		}

		public ERR YCalTuneSave()
		{
			return this.Send("ycal tune save").Error;
		}

		public ERR YCalStore()
		{
			return this.Send("ycal store").Error;
		}

		/// <summary>
		/// The Y calibration ratios as the device prints them.
		/// </summary>
		public string YCalRatios()
		{
			return this.Send("ycal ratios").Response;
		}

		public StringResponse ReadBarcode()
		{
			// Returns the raw reply, with any error already stored by Send.
			return this.Send("barcode");
		}
	}
}
