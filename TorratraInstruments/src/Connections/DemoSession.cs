using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;

namespace Torratra.Instruments.Connections
{
    /// <summary>
    /// Simulated session that answers commands from a fixed table without touching hardware; every
    /// session-level call succeeds and writes nothing to a port. The sync commands of NorthFork
    /// are answered from a store kept in memory for the life of the session.
    /// </summary>
    public class DemoSession : IComPortSession
    {
        #region fields

        /// <summary>
        /// Re-reads the embedded resource on every access. Yields an empty string when the resource
        /// is missing, so replies built from it still end in the prompt.
        /// </summary>
        private static string Json
        {
            get
            {
                var numberString = "";
                using (var s = typeof(DemoSession).GetTypeInfo().Assembly.GetManifestResourceStream("Torratra.Instruments.Devices.JSON.txt"))
                {
                    if (s != null)
                    {
                        using (var reader = new StreamReader(s))
                        {
                            numberString = reader.ReadToEnd();
                        }
                    }
                }
                return numberString;
            }
        }
        /// <summary>
        /// Keys must match the command text exactly, including the trailing carriage return. A "*"
        /// at the end of a key stands for any one word, so one key answers a setting with every
        /// value.
        /// Any other command, even one differing only in spacing, falls through to
        /// InvalidCommmand.
        /// </summary>
        private readonly Dictionary<string,string> _dictionary = new Dictionary<string, string>
        {
            {"int_time auto\r","\r\n05.00\r\n\r\n>" },
            {"int_time\r","\r\n01.00\r\n\r\n>" },
            {"start auto\r",$"{Json}\r\n\r\n>" },
            {"has laserpwrs\r","\r\n01\r\n\r\n>" },
            {"has raster\r","\r\n01\r\n\r\n>" },
            {"has matching\r","\r\n01\r\n\r\n>" },
            {"has data\r","\r\n1111\r\n\r\n>" },
            {"has wavelength\r","\r\n0785\r\n\r\n>" },
            {"has range\r","\r\n04002300\r\n\r\n>" },
            {"has json\r","\r\n01\r\n\r\n>" },
            {"has device_lib\r","\r\n01\r\n\r\n>" },
            {"has profiler\r","\r\n01\r\n\r\n>" },
            {"has drs\r","\r\n00\r\n\r\n>" },
            {"has encrypted_lib\r","\r\n01\r\n\r\n>" },
            {"has eng\r","\r\n00\r\n\r\n>" },
            {"has processor\r","\r\n01\r\n\r\n>" },
            {"\r","\r\n\r\n>" },
            {"software pin\r","\r\nPin Unlocked" },
            {"software on\r","\r\n\r\n>" },
            {"software off\r","\r\n\r\n>" },
            {"software model\r","\r\nDemo Spectrometer\r\n\r\n>" },
            {"software serial\r","\r\nFakeSerialNumber\r\n\r\n>" },
            {"software firmware\r","\r\nV2.29\r\n\r\n>" },
            {"a5version\r","\r\n0.040\r\n\r\n>" },
            {"laserpwr\r","\r\nCLASS 3B\r\n\r\n>" },
            {"status save off\r","\r\nCLASS 3B\r\n\r\n>" },
            {"status delay 0\r","\r\nCLASS 3B\r\n\r\n>" },
            {"drs off\r","\r\nCLASS 3B\r\n\r\n>" },
            {"lib ver stj\r","                     3\r\n\r\n>" },
            {"profiler\r","\r\n\r\n>" },
            {"profiler on\r","\r\n\r\n>" },
            {"profiler off\r","\r\n\r\n>" },
            {"profiler laserpwr on\r","\r\n\r\n>" },
            {"profiler laserpwr off\r","\r\n\r\n>" },
            {"profiler laserpwr 1\r","\r\n\r\n>" },
            {"profiler laserpwr levels 30 40 50 60 70\r","\r\n\r\n>" },
            {"profiler threshold 0.85\r","\r\n\r\n>" },
            {"profiler int_time 0.2\r","\r\n\r\n>" },
            {"profiler referencing on\r","\r\n\r\n>" },
            {"profiler referencing off\r","\r\n\r\n>" },
            {"profiler gimbal 100\r","\r\n\r\n>" },
            {"profiler gimbal offset 50\r","\r\n\r\n>" },
            {"lib count\r","00050\r\n\r\n>" },
            {"start\r","LastAcquisition.json" },
            {"start match\r","LastAcquisition.json\r\n\r\n>" },
            {"download LastAcquisition.json\r","12345\r\n\r\n>" },
            {"datetime\r","\r\n"+System.DateTime.Now+"\r\n\r\n>" },
            {"software wagonhound\r","\r\n1.00\r\n\r\n>" },
            {"a5kernelversion\r","\r\n4.1.15\r\n\r\n>" },
            {"status magsw\r","\r\nInterlock 1 SAFE\r\nInterlock 2 SAFE\r\n\r\n>" },
            {"method *\r","\r\n\r\n>" },
            {"laserpwr on\r","\r\n\r\n>" },
            {"laserpwr off\r","\r\n\r\n>" },
            {"laserpwr *\r","\r\n\r\n>" },
            {"raster on\r","\r\n\r\n>" },
            {"raster off\r","\r\n\r\n>" },
            {"referencing *\r","\r\n\r\n>" },
            {"cal *\r","\r\n\r\n>" },
            {"baselining *\r","\r\n\r\n>" },
            {"int_time auto  *\r","\r\n\r\n>" },
            {"int_time  *\r","\r\n\r\n>" },
            {"int_time max *\r","\r\n\r\n>" },
            {"averages  *\r","\r\n\r\n>" },
            {"start op *\r","LastAcquisition.json\r\n\r\n>" },
            {"profiler int_time *\r","\r\n\r\n>" },
            {"profiler gimbal *\r","\r\n\r\n>" },
            {"profiler laserpwr *\r","\r\n\r\n>" },
            {"profiler threshold *\r","\r\n\r\n>" },
            {"correlate *\r","LastAcquisition.json\r\n\r\n>" },
            {"software transfer on\r","\r\n\r\n>" },
            {"software transfer off\r","\r\n\r\n>" },
            {"upload * *\r","\r\n\r\n>" },
            {"reboot\r","\r\n\r\n>" },
            {"tip\r","\r\n0\r\n\r\n>" },
            {"params\r","\r\n785.0 400 2300\r\n\r\n>" },
            {"status\r","\r\nStatus\r\nSave OFF\r\nFactory mode OFF\r\nDelay 0\r\nCorrelation threshold: 0.85\r\n\r\n>" }
        };

        /// <summary>
        /// Files held for the sync commands, by kind and name.
        /// </summary>
        private readonly Dictionary<SyncCommandType, Dictionary<string, byte[]>> _syncStore = new Dictionary<SyncCommandType, Dictionary<string, byte[]>>();

        /// <summary>
        /// Data announced by the last download command, handed out by SendAck.
        /// </summary>
        private byte[] _download;

        /// <summary>
        /// Where the bytes of the next SendBytes go, set by a sync add command.
        /// </summary>
        private Action<byte[]> _upload;

        /// <summary>
        /// Folder of the acquisitions made on the instrument.
        /// </summary>
        private const string RecentFolder = "/torratra/userspectra/.recent";

        /// <summary>
        /// Files in RecentFolder: one acquisition made on the instrument until the folder is
        /// deleted.
        /// </summary>
        private readonly List<string> _recent = new List<string> { "Acquisition1.json" };

        #endregion

        public event System.EventHandler<System.EventArgs> UsbDisconnected;

        public void Dispose()
        {
        }

        public bool IsValid => true;

        public ERR InitSession(string comPort) => new ERR(false);

        /// <summary>
        /// Looks up the reply only; responseType, readExactly and timeoutExtension are ignored. The
        /// passed-in err is returned, and it is marked only on an unknown command.
        /// </summary>
        public ERR SendCommandGetResponse(ERR err, string command, out string response, ResponseType responseType = ResponseType.Standard,
            int readExactly = 0, int timeoutExtension = 0)
        {
            if (!Answer(command, out response))
            {
                response = "";
                err.SetError(ErrorCodeEnum.InvalidCommmand);
            }
            return err;
        }

        public ERR SendCommand(ERR err, string command) => err;

        /// <summary>
        /// Looks the command up in the table, then with its last one or two words as "*"; sync
        /// commands go to the store, commands on RecentFolder to its list, and the service portal's
        /// commands are answered by Service first.
        /// A download command leaves the spectrum resource for SendAck.
        /// </summary>
        private bool Answer(string command, out string response)
        {
            var text = command.TrimEnd('\r');
            if (text.StartsWith("sync "))
            {
                return Sync(text.Split(' '), out response);
            }
            if (Service(text, out response))
            {
                return true;
            }
            if (text.Contains(RecentFolder))
            {
                return Recent(text, out response);
            }
            var head = text;
            var tail = "\r";
            while (!_dictionary.TryGetValue(head + tail, out response))
            {
                var space = head.LastIndexOf(' ');
                if (space <= 0 || tail.Length == 5)
                {
                    return false;
                }
                head = head.Substring(0, space);
                tail = " *" + tail;
            }
            if (text.StartsWith("download "))
            {
                _download = Encoding.UTF8.GetBytes(Json);
            }
            return true;
        }

        /// <summary>
        /// "sync get kind [name]" announces the listing or the file, "sync add kind name length"
        /// takes the next SendBytes, "sync delete kind name" removes a file and "sync flush get"
        /// drops the samples and audit trail the host has pulled.
        /// </summary>
        private bool Sync(string[] words, out string response)
        {
            response = "\r\n\r\n>";
            SyncCommandType kind;
            if (words.Length == 3 && words[1] == "flush")
            {
                if (words[2] == "get")
                {
                    _syncStore.Remove(SyncCommandType.Samples);
                    _syncStore.Remove(SyncCommandType.AuditTrail);
                }
                return true;
            }
            if (words.Length < 3 || !Enum.TryParse(words[2], out kind))
            {
                return false;
            }
            if (!_syncStore.ContainsKey(kind))
            {
                _syncStore[kind] = new Dictionary<string, byte[]>();
            }
            var files = _syncStore[kind];
            switch (words[1])
            {
                case "get" when words.Length == 3:
                    _download = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SyncFile
                    {
                        FileType = kind,
                        SyncNames = files.Select(f => SyncEntry(f.Key, f.Value)).ToList()
                    }));
                    break;
                case "get" when words.Length == 4 && files.ContainsKey(words[3]):
                    _download = files[words[3]];
                    break;
                case "add" when words.Length == 5:
                    _upload = data => files[words[3]] = data;
                    return true;
                case "delete" when words.Length == 4:
                    return files.Remove(words[3]);
                default:
                    return false;
            }
            response = string.Format("\r\n{0}\r\n\r\n>", _download.Length);
            return true;
        }

        /// <summary>
        /// A listing entry; a JSON file with a Version, or an XML file (a library) with a Version
        /// element, gives its version and Name its description.
        /// </summary>
        private static SyncName SyncEntry(string name, byte[] data)
        {
            var entry = new SyncName { Name = name, Version = "0", Description = string.Empty };
            try
            {
                var json = JObject.Parse(Encoding.UTF8.GetString(data));
                entry.Version = (string)json["Version"] ?? entry.Version;
                entry.Description = (string)json["Name"] ?? entry.Description;
            }
            catch (JsonException)
            {
                try
                {
                    var xml = XDocument.Load(new MemoryStream(data)).Root;
                    entry.Version = (string)xml.Element("Version") ?? entry.Version;
                    entry.Description = (string)xml.Element("Name") ?? entry.Description;
                }
                catch (XmlException)
                {
                    // neither JSON nor XML: the entry keeps version 0
                }
            }
            return entry;
        }

        #region service portal

        /// <summary>
        /// The factory EEPROM that "eeprom factory" puts back.
        /// </summary>
        private static readonly byte[] FactoryEeprom = Encoding.UTF8.GetBytes("Demo Spectrometer factory EEPROM");

        /// <summary>
        /// The device log: every command the session was sent, one line each with LF endings.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();

        private byte[] _eeprom = FactoryEeprom;

        private bool _laserOn;

        private string _yCalRatios = "0.16    0.66    0.30    1.00    0.24    0.20    0.15    0.69";

        /// <summary>
        /// Logs the command, then answers the service portal's commands from the session's state:
        /// "serialnum set" and "laserpwr class" change what "software serial" and "laserpwr" answer,
        /// "laserpwr on/off" the laser line of "voltages", "ycal store" the ratios, and "eeprom"
        /// get/set/factory the EEPROM. False for a command it does not answer.
        /// </summary>
        private bool Service(string text, out string response)
        {
            _log.AppendFormat("{0:yyyy-MM-dd HH:mm:ss} {1}\n", DateTime.Now, text);
            var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var command = text.ToLowerInvariant();
            string reply = null;
            if (command == "laserpwr on" || command == "laserpwr off")
            {
                _laserOn = command == "laserpwr on";
            }
            else if (command.StartsWith("laserpwr class ") && words.Length == 3)
            {
                _dictionary["laserpwr\r"] = string.Format("\r\nCLASS {0}\r\n\r\n>", words[2] == "3" ? "3B" : words[2]);
                reply = string.Empty;
            }
            else if (command.StartsWith("serialnum set ") && words.Length >= 3)
            {
                _dictionary["software serial\r"] = string.Format("\r\n{0}\r\n\r\n>", words[words.Length - 1]);
                reply = string.Empty;
            }
            else if (command == "voltages")
            {
                reply = string.Format("Voltages\r\n3V3 3.30\r\n1V8 1.80\r\n2V5 2.50\r\n26V 26.00\r\n6V 5.80\r\n1V5 1.50\r\nMAIN 2.50\r\nLD 1.20\r\nLASER {0}",
                    _laserOn ? "3.10" : "0.10");
            }
            else if (command == "temps")
            {
                reply = "Temps\r\nLASER 31.5\r\nAMBIENT 24.0";
            }
            else if (command == "ad_read")
            {
                var millivolts = new[] { 1500, 3300, 1800, 2500, 5000, 5800, 6000, 900, 1200, 0, 0, 0, 2200, 0, 12000 };
                reply = string.Join("\r\n", millivolts.Select((mv, i) => string.Format("AD{0} = {1} mV", i, mv)));
            }
            else if (command == "itemp")
            {
                reply = "ITemp = -5.0 C";
            }
            else if (command == "cal validate")
            {
                var ideal = new[] { 448.0, 620.9, 1001.4, 1031.8, 1155.3, 1450.5, 1583.1, 1602.3, 2240.0 };
                var delta = new[] { 0.4, -0.3, 0.2, 0.5, -0.6, 0.3, -0.2, 0.4, 0.7 };
                reply = "Calibration validation\r\n" + string.Join("\r\n", ideal.Select((peak, i) => string.Format(CultureInfo.InvariantCulture,
                    "Peak {0}: {1:0.0} ideal {2:0.0} (delta {3:0.0})", i + 1, peak + delta[i], peak, delta[i]))) + "\r\nChi squared: 1.02";
            }
            else if (command == "barcode")
            {
                reply = "DEMO-0001";
            }
            else if (command == "power on" || command == "power off" || command == "screen cal" || command == "ycal tune" || command == "ycal tune save")
            {
                reply = string.Empty;
            }
            else if (command == "ycal store")
            {
                _yCalRatios = "0.17    0.65    0.31    1.00    0.25    0.21    0.16    0.70";
                reply = string.Empty;
            }
            else if (command == "ycal ratios")
            {
                reply = "YCal Factory Ratios:     " + _yCalRatios;
            }
            else if (command == "eeprom factory")
            {
                _eeprom = FactoryEeprom;
                reply = string.Empty;
            }
            else if (command.StartsWith("eeprom set ") && words.Length == 3)
            {
                _upload = data => _eeprom = data;
                reply = string.Empty;
            }
            else if (command == "eeprom get" || command == "download /torratra/vcomm_processorcpp.log")
            {
                _download = command == "eeprom get" ? _eeprom : Encoding.UTF8.GetBytes(_log.ToString());
                reply = _download.Length.ToString();
            }
            response = reply == null ? null : string.Format("\r\n{0}\r\n\r\n>", reply);
            return reply != null;
        }

        #endregion

        /// <summary>
        /// "ls" lists RecentFolder, "download" announces the stored spectrum for one of its files
        /// and "del" empties it.
        /// </summary>
        private bool Recent(string text, out string response)
        {
            response = "\r\n\r\n>";
            var file = text.Substring(text.IndexOf(RecentFolder) + RecentFolder.Length).TrimStart('/');
            switch (text.Split(' ')[0])
            {
                case "ls":
                    response = "\r\n" + string.Join("\r\n", _recent) + response;
                    return true;
                case "download" when _recent.Contains(file):
                    _download = Encoding.UTF8.GetBytes(Json);
                    response = string.Format("\r\n{0}\r\n\r\n>", _download.Length);
                    return true;
                case "del":
                    _recent.Clear();
                    return true;
                default:
                    return false;
            }
        }

        public bool UseSha1 { get; set; }
        public bool UseOldEncoding { get; set; }
        public async Task<ERR> InitSession(ERR err, string comPort)
        {
           await Task.Run(() => { });
           return err;
        }

        public async Task<ERR> CleanSession(ERR err, bool deviceConnected = true)
        {
            await Task.Run(() => { });
            return err;
        }

        /// <summary>
        /// Ignores size and always returns the resource text followed by a fixed tail and the
        /// prompt.
        /// </summary>
        public ERR StreamResponse(ERR err, out StringBuilder response, int size, int timeoutExtension = 0)
        {
            response = new StringBuilder(Json + "1234" + "\r\n\r\n>");
            return err;
        }

        public void ClearBuffer()
        {
        }

        public int BytesSent { get; set; }
        public ERR CloseSession() => new ERR(false);

        public StringResponse SendCommand(string command, System.TimeSpan timeout)
        {
            string raw;
            var err = SendCommandGetResponse(new ERR(false), command, out raw);
            return new StringResponse(err, raw);
        }

        /// <summary>
        /// Like SendAck, hands out the data announced before; length is ignored.
        /// </summary>
        public DataResponse SendCommand(string command, int length, System.TimeSpan timeout) => SendAck(length, timeout);

        public DataResponse SendAck(int length, System.TimeSpan timeout)
        {
            var response = new DataResponse(new ERR(false), string.Empty);
            if (_download == null)
            {
                response.Error.SetError(ErrorCodeEnum.InvalidData, "Nothing to download");
            }
            response.Data = _download;
            _download = null;
            return response;
        }

        public StringResponse StandardTerminated(string command, System.TimeSpan timeout)
        {
            var response = SendCommand(command + "\r", timeout);
            response.Response = ComPortBase.Terminated(response.Raw);
            return response;
        }

        public IntegerResponse StandardInteger(string command, System.TimeSpan timeout)
        {
            var response = StandardTerminated(command, timeout);
            return new IntegerResponse(response.Error, response.Raw, response.Response, command);
        }

        /// <summary>
        /// Stores the bytes where the last sync add asked for them; any other upload is taken and
        /// dropped.
        /// </summary>
        public StringResponse SendBytes(byte[] firmwareByteArray)
        {
            _upload?.Invoke(firmwareByteArray);
            _upload = null;
            return new StringResponse(new ERR(false), "\r\n\r\n>");
        }

        public StringResponse StandardAck(int count, System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);

        public StringResponse StandardNack(System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);
    }
}
