using System;
using System.Linq;
using System.Threading.Tasks;
using Torratra.Common;
using Torratra.DataTypes;

namespace Torratra.Instruments.Connections
{
    /// <summary>
    /// Common part of a serial session: the port-specific reads and writes are left to the derived
    /// class, while the command forms of IComPortSession are built here from them.
    /// </summary>
    public abstract class ComPortBase : IComPortSession
    {
        private const string _logger = "Torratra.Instruments.Connections.ComPortBase";

        /// <summary>
        /// ASCII ACK, sent to ask the device for the data it has announced.
        /// </summary>
        private const string Ack = "\u0006";

        /// <summary>
        /// ASCII NAK, found in a reply when the device refuses a command or a transfer.
        /// </summary>
        private const char Nack = (char)21;

        protected ComPortBase()
        {
            ComName = string.Empty;
            QuickTimeout = new TimeSpan(0, 0, 0, 2);
        }

        public event EventHandler<EventArgs> UsbDisconnected;

        /// <summary>
        /// Name of the open port; empty while no port is open.
        /// </summary>
        public string ComName { get; protected set; }

        public TimeSpan QuickTimeout { get; set; }
        public bool UseSha1 { get; set; }
        public bool UseOldEncoding { get; set; }
        public bool IsValid => CheckValid();

        protected abstract bool CheckValid();
        public abstract void ClearBuffer();
        public abstract ERR InitSession(string comPort);
        public abstract ERR CloseSession();
        public abstract StringResponse SendCommand(string command, TimeSpan timeout);
        public abstract DataResponse SendCommand(string command, int length, TimeSpan timeout);
        public abstract StringResponse SendBytes(byte[] firmwareByteArray);

        /// <summary>
        /// Returns the raw reply. readExactly reads a fixed number of bytes instead of text, and
        /// timeoutExtension adds milliseconds to the quick timeout.
        /// </summary>
        public ERR SendCommandGetResponse(ERR errorIn, string command, out string response, ResponseType responseType = ResponseType.Standard,
            int readExactly = 0, int timeoutExtension = 0)
        {
            response = string.Empty;
            if (errorIn.IsAnError)
            {
                return errorIn;
            }
            var timeout = QuickTimeout + TimeSpan.FromMilliseconds(timeoutExtension);
            if (readExactly > 0 || responseType == ResponseType.SpecifiedLength)
            {
                var data = SendCommand(command, readExactly, timeout);
                if (data.Error.IsAnError)
                {
                    return data.Error;
                }
                response = new string(data.Data.Select(b => (char)b).ToArray());
                return errorIn;
            }
            var reply = SendCommand(command, timeout);
            if (reply.Error.IsAnError)
            {
                return reply.Error;
            }
            response = reply.Raw;
            return errorIn;
        }

        public async Task<ERR> InitSession(ERR errorIn, string comPort)
        {
            if (!errorIn.IsAnError)
            {
                await Task.Run(() => { errorIn = InitSession(comPort); });
            }
            return errorIn;
        }

        /// <summary>
        /// Empties the buffers while the device still answers, then closes the port.
        /// </summary>
        public async Task<ERR> CleanSession(ERR errorIn, bool deviceConnected = true)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (deviceConnected && IsValid)
                    {
                        ClearBuffer();
                    }
                    var err = CloseSession();
                    if (err.IsAnError && !errorIn.IsAnError)
                    {
                        errorIn = err;
                    }
                }
                catch (Exception ex)
                {
                    SystemLogger.Exception(_logger, "CleanSession", ex);
                    errorIn.SetError(ErrorCodeEnum.ComCloseFailed, "Could not clean session");
                }
            });
            return errorIn;
        }

        public DataResponse SendAck(int length, TimeSpan timeout)
        {
            return SendCommand(Ack, length, timeout);
        }

        /// <summary>
        /// Sends the command with a carriage return; Response is the reply without the prompt.
        /// </summary>
        public StringResponse StandardTerminated(string command, TimeSpan timeout)
        {
            var reply = SendCommand(command + "\r", timeout);
            if (!reply.Error.IsAnError)
            {
                reply.Response = Terminated(reply.Raw);
            }
            return reply;
        }

        public IntegerResponse StandardInteger(string command, TimeSpan timeout)
        {
            var reply = StandardTerminated(command, timeout);
            return new IntegerResponse(reply.Error, reply.Raw, reply.Response, command);
        }

        public void Dispose()
        {
            CloseSession();
        }

        /// <summary>
        /// Strips the line breaks around a reply and the prompt that ends it.
        /// </summary>
        internal static string Terminated(string raw)
        {
            return (raw ?? string.Empty).TrimEnd().TrimEnd('>').Trim('\r', '\n', ' ');
        }

        /// <summary>
        /// Sum of all bytes, the four-byte integrity value of a transfer without SHA-1.
        /// </summary>
        public static uint CalculateCheckSum(byte[] data)
        {
            uint sum = 0;
            foreach (var b in data)
            {
                sum += b;
            }
            return sum;
        }

        /// <summary>
        /// Reads the four-byte integrity value that follows a payload of the given length.
        /// </summary>
        public static uint GetCheckSum(byte[] data, int length)
        {
            return BitConverter.ToUInt32(data, length);
        }

        /// <summary>
        /// Marks err when the reply carries a NAK.
        /// </summary>
        public static void CheckNack(ERR err, string raw, string command)
        {
            if (raw != null && raw.Contains(Nack))
            {
                err.SetError(ErrorCodeEnum.IncorrectResponse, string.Format("Device refused [{0}]", command));
            }
        }
    }
}
