using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Torratra.Instruments.Devices
{
	/// <summary>
	/// Maps the system's serial ports to display strings of the form " Caption" and keeps those
	/// whose caption matches a known spectrometer name.
	/// </summary>
	public class VComSelector
	{
		private static IEnumerable<string> GetComList()
		{
			//Получаем список портов
			string[] portnames = SerialPort.GetPortNames();
			return portnames.ToList();
		}


		/// <summary>
		/// Возвращает список досутпных портов. Список отфильтрован для возможной работы только с Выбросом.
		/// </summary>
		/// <param name="knownComList"></param>
		public static void GetValidComList(out List<string> knownComList)
		{
			var comList = GetComList();

			// The WMI query matches ports by DeviceID, so ports without a WIN32_SerialPort entry
			// drop out of the join.
			using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
			{
				var pnpDevices = searcher.Get().Cast<ManagementBaseObject>().ToArray();
				// находим подключенные COM порты и их имена

				var connectedComPorts = comList.Join(
									pnpDevices,
									n => n,
									p => p["DeviceID"].ToString(),
									(n, p) => " " + p["Caption"]).ToList();

				knownComList = SiftComList(connectedComPorts);

				// If no caption matches a known name, every connected port is returned instead, so
				// the caller still gets a non-empty list when ports exist.
				if (!knownComList.Any() && connectedComPorts.Any())
				{
					knownComList = connectedComPorts;
				}
			}
		}

		private static List<string> SiftComList(List<string> siftList)
		{
			var retList = new List<string>();
			var names = new []
			{
				"CBEx",
				"IDRamanMini",
				"MITRA",					// VoxEx Legacy 1
				"Mira M-1",					// VoxEx Legacy 2
				"Mira M-2",					// VoxEx Legacy 3
				"ELMO GMAS",
				"HandyRam",					// VoxEx Handy
				"SPECTROMETER",				// Spectrometer from ARM/NS7
				"FFI",						// Ahura FirstDefender
				"FFI CDC",					// Ahura FirstDefender ARM M4
				"Spectrometer",				// Ahura FirstDefender RMX
				"Gadget Serial"				// BTK Beta
			};

			// Names are tried in array order and a caption can match several of them ("FFI" and
			// "FFI CDC", "Spectrometer" and "SPECTROMETER" under IgnoreCase), so the result may
			// hold the same port more than once.
			foreach (var name in names)
				retList.AddRange(siftList.Where(s => Regex.IsMatch(s, name, RegexOptions.IgnoreCase)));

			return retList;
		}

		public static string ParseComString(string comPort)
		{
			if (string.IsNullOrEmpty(comPort))
				return String.Empty;

			// Takes the text inside the last parentheses, e.g. " USB Serial (COM5)" gives "COM5".
			int start = comPort.LastIndexOf("(", StringComparison.Ordinal) + 1;
			int count = comPort.LastIndexOf(")", StringComparison.Ordinal) - start;

			return comPort.Substring(start, count);
		}
	}
}
