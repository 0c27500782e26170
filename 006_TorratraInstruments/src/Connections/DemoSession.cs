using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Torratra.DataTypes;

namespace Torratra.Instruments.Connections
{
    /// <summary>
    /// Simulated session that answers commands from a fixed table without touching hardware; every
    /// session-level call succeeds and writes nothing to a port.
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
        /// Keys must match the command text exactly, including the trailing carriage return. Any
        /// other command, even one differing only in spacing, falls through to InvalidCommmand.
        /// </summary>
        private readonly Dictionary<string,string> _dictionary = new Dictionary<string, string>
        {
            {"int_time auto\r","\r\n05.00\r\n\r\n>" },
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
            {"DateTime\r","\r\n"+System.DateTime.Now+"\r\n\r\n>" }
        };

        #endregion

        public event System.EventHandler<System.EventArgs> UsbDisconnected;

        public void Dispose()
        {
        }

        public bool IsValid => true;

        public ERR InitSession(string comPort) => new ERR(false);

        /// <summary>
        /// Looks up the reply only; responseType, readExactly and timeoutExtention are ignored. The
        /// passed-in err is returned, and it is marked only on an unknown command.
        /// </summary>
        public ERR SendCommandGetResponse(ERR err, string command, out string response, ResponseType responseType = ResponseType.Standard,
            int readExactly = 0, int timeoutExtention = 0)
        {
            if (_dictionary.ContainsKey(command))
            {
                response = _dictionary[command];
            }
            else
            {
                response = "";
                err.SetError(ErrorCodeEnum.InvalidCommmand);
            }
            return err;
        }

        public ERR SendCommand(ERR err, string command) => err;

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

        public StringResponse SendCommand(string command, System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);

        public DataResponse SendCommand(string command, int length, System.TimeSpan timeout) => new DataResponse( new ERR(false), string.Empty);

        public DataResponse SendAck(int length, System.TimeSpan timeout) => new DataResponse(new ERR(false), string.Empty);

        public StringResponse StandardTerminated(string command, System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);
        public IntegerResponse StandardInteger(string command, System.TimeSpan timeout) => new IntegerResponse(new ERR(false), string.Empty,string.Empty, command);

        /// <summary>
        /// Returns null rather than a response object, so callers that dereference the result will
        /// throw.
        /// </summary>
        public StringResponse SendBytes(byte[] firmwareByteArray) => null;

        public StringResponse StandardAck(int count, System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);

        public StringResponse StandardNack(System.TimeSpan timeout) => new StringResponse(new ERR(false), string.Empty);
    }
}
