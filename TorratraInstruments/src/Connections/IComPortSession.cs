/*
 * Contract for a command session with an instrument: DemoSession answers from a table in memory,
 * while PInvokePort's matching methods use a serial port. Some calls take an ERR and return it,
 * and others return StringResponse, DataResponse or IntegerResponse objects.
 */
using System;
using System.Threading.Tasks;
using Torratra.DataTypes;


namespace Torratra.Instruments.Connections
{
    public interface IComPortSession : IDisposable
    {
        event EventHandler<EventArgs> UsbDisconnected;
        bool IsValid { get; }
        bool UseSha1 { get; set; }
        bool UseOldEncoding { get; set; }

        /// <summary>
        /// readExactly and timeoutExtension let callers ask for a fixed-size read or a longer wait
        /// than the default.
        /// </summary>
        ERR SendCommandGetResponse(ERR errorIn, string command, out string response, ResponseType responseType = ResponseType.Standard,
            int readExactly = 0, int timeoutExtension = 0);

        Task<ERR> InitSession(ERR errorIn, string comPort);

        Task<ERR> CleanSession(ERR errorIn, bool deviceConnected = true);

        void ClearBuffer();

        ERR InitSession(string comPort);

        ERR CloseSession();

        StringResponse SendCommand(string command, TimeSpan timeout);

        /// <summary>
        /// Returns bytes as Data: PInvokePort writes the command and reads length bytes plus a
        /// check, while DemoSession hands out data that an earlier command announced.
        /// </summary>
        DataResponse SendCommand(string command, int length, TimeSpan timeout);

        DataResponse SendAck(int length, TimeSpan timeout);

        StringResponse StandardTerminated(string command, TimeSpan timeout);

        IntegerResponse StandardInteger(string command, TimeSpan timeout);

        StringResponse SendBytes(byte[] firmwareByteArray);
    }
}
