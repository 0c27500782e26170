using System;
using System.Text;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.Instruments.Connections;

namespace Torratra.Instruments.Devices
{
    /// <summary>
    /// Device side of the sync: lists, reads, adds and deletes the files of one kind on the
    /// instrument. A read answers with the byte count first and sends the data after an
    /// acknowledge, as a file download does.
    /// </summary>
    public class NorthFork
    {
        private const string _logger = "Torratra.Instruments.Devices.NorthFork";
        private readonly IComPortSession _session;
        private readonly TimeSpan _timeout = new TimeSpan(0, 0, 0, 10);

        public NorthFork(IComPortSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Without a name, Response holds the listing of the kind as a SyncFile in JSON; with a
        /// name, Data holds that file.
        /// </summary>
        public SyncResponse SyncGet(SyncCommandType type, string name = null)
        {
            var command = name == null ? string.Format("sync get {0}", type) : string.Format("sync get {0} {1}", type, name);
            var length = _session.StandardInteger(command, _timeout);
            if (length.Error.IsAnError)
            {
                return new SyncResponse(length.Error, null);
            }
            var data = _session.SendAck(length.Response, _timeout);
            return new SyncResponse(data.Error, data.Error.IsAnError ? null : data.Data);
        }

        public ERR SyncAdd(SyncCommandType type, string name, string data)
        {
            return SyncAdd(type, name, Encoding.UTF8.GetBytes(data));
        }

        public ERR SyncAdd(SyncCommandType type, string name, byte[] data)
        {
            var response = _session.StandardTerminated(string.Format("sync add {0} {1} {2}", type, name, data.Length), _timeout);
            if (!response.Error.IsAnError)
            {
                response = _session.SendBytes(data);
            }
            if (response.Error.IsAnError)
            {
                SystemLogger.Fatal(_logger, string.Format("Could not add [{0}] to {1}", name, type));
            }
            return response.Error;
        }

        public ERR SyncDelete(SyncCommandType type, string name)
        {
            return _session.StandardTerminated(string.Format("sync delete {0} {1}", type, name), _timeout).Error;
        }

        /// <summary>
        /// true drops the files the host has pulled (samples, audit trail); false commits the
        /// files it has pushed.
        /// </summary>
        public ERR SyncFlush(bool get)
        {
            return _session.StandardTerminated(string.Format("sync flush {0}", get ? "get" : "add"), _timeout).Error;
        }
    }

    /// <summary>
    /// Reply of NorthFork.SyncGet: the data read, and the same data as text.
    /// </summary>
    public class SyncResponse : ResponseBase
    {
        public SyncResponse(ERR error, byte[] data) : base(error, string.Empty)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        public string Response => Data == null ? null : Encoding.UTF8.GetString(Data);
    }
}
