/*
 * Talks to an instrument over a Windows serial port through kernel32 calls. It opens the port
 * exclusively, sets 256000 baud, 8 data bits and one stop bit, and sets the read timeout again
 * before each send. Text commands go out as UTF-8, and their reply is read until it ends on '>'.
 * Data downloads read an exact byte count and check a trailing SHA-1 hex digest or checksum.
 * Uploads append the same kind of check, go out in 7600-byte chunks and then poll for a reply.
 * Every call uses the one handle in _portHandle, so InitSession must succeed before anything is
 * sent, and CloseSession releases the handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Torratra.Common;
using Torratra.DataTypes;

namespace Torratra.Instruments.Connections
{
    public class PInvokePort : ComPortBase
    {
        private const string _logger = "Torratra.Instruments.Connections.PInvokePort";

        private IntPtr _portHandle;
        /// <summary>
        /// Compared in SetTimeout to skip a repeated timeout; only the constructor sets it, to
        /// zero.
        /// </summary>
        private TimeSpan _lastTimeout;
        /// <summary>
        /// The COMMTIMEOUTS handed to SetCommTimeouts; SetTimeout changes only
        /// ReadTotalTimeoutConstant before each send.
        /// </summary>
        private COMMTIMEOUTS _timeouts;
        /// <summary>
        /// Counts kept by the data SendCommand: downloads that passed the check, downloads of the
        /// wrong size, and checksum failures.
        /// </summary>
        private int _succeeded;
        private int _length;
        private int _checkSum;
        /// <summary>
        /// The byte value of '&gt;', the character a text reply ends on; it is the first of the two
        /// bytes BitConverter gives for a char on a little-endian machine.
        /// </summary>
        readonly byte _lastChar = BitConverter.GetBytes('>')[0];

        public PInvokePort()
        {
            _lastTimeout = new TimeSpan(0);

            _portHandle = IntPtr.Zero;
            // Ten minutes, so WriteTotalTimeoutConstant is 600000 ms; with
            // WriteTotalTimeoutMultiplier at 100 ms per byte, a 7600-byte chunk may take up to
            // 600000 + 760000 ms before WriteFile gives up.
            var qtimeout = new TimeSpan(0, 0, 10, 0);
            // ReadIntervalTimeout of 5 ms ends a read once the line is quiet for 5 ms between
            // bytes; ReadTotalTimeoutConstant is replaced by SetTimeout, and these values only
            // reach the driver through SetTimeout.
            _timeouts = new COMMTIMEOUTS
            {
                ReadIntervalTimeout = 5,
                ReadTotalTimeoutMultiplier = 0,
                ReadTotalTimeoutConstant = 1000,
                WriteTotalTimeoutMultiplier = 100,
                WriteTotalTimeoutConstant = Convert.ToUInt32(qtimeout.TotalMilliseconds)
            };
        }

        public override void ClearBuffer()
        {
            // Asks the driver through PurgeComm to discard what it holds for the port, so a late
            // reply to an earlier command is not read as the answer to the next one.
            PurgeComm(_portHandle, 0x000c);
        }

        protected override bool CheckValid()
        {
            return _portHandle != IntPtr.Zero;
        }

   
        public override ERR InitSession(string comPort)
        {
            var err = new ERR();
            try
            {
                // The handle and ComName are cleared first, so any failure below leaves the port
                // looking closed.
                _portHandle = IntPtr.Zero;
                ComName = String.Empty;
                // The \\.\ prefix opens the port in the Win32 device namespace, which also reaches
                // names such as COM10. FileShare.None keeps other openers out, and flags 0 gives a
                // synchronous handle, which is why ReadFile and WriteFile pass 0 for overlapped.
                _portHandle = CreateFile("\\\\.\\" + comPort,
                                         FileAccess.ReadWrite,
                                         FileShare.None,
                                         IntPtr.Zero,
                                         FileMode.Open, 0, IntPtr.Zero);
                // CreateFile reports failure as INVALID_HANDLE_VALUE (-1), not zero, so both are
                // checked.
                if (_portHandle == IntPtr.Zero || _portHandle == new IntPtr(-1))
                {
                    err.SetError(ErrorCodeEnum.ComOpenFailed, string.Format("Could not open {0}", comPort));
                    _portHandle = IntPtr.Zero;
                }
                else
                {
                    var dcb = new DCB();

                    // Get the current configuration
                    if (GetCommState(_portHandle, ref dcb))
                    {
                        // Settings go on top of the port's current state, so native fields not set
                        // here, such as Parity, keep the driver's values; StopBits 0 means one
                        // stop bit.
                        dcb.BaudRate = 256000;
                        dcb.ByteSize = 8;
                        dcb.fBinary = 1;
                        dcb.fDtrControl = 1;
                        dcb.fRtsControl = 1;
                        dcb.fAbortOnError = 0;
                        dcb.fTXContinueOnXoff = 0;
                        dcb.fParity = 0;
                        // Apply the same settings to the native bitfield word: fBinary, fParity,
                        // fDtrControl, fTXContinueOnXoff, fRtsControl and fAbortOnError.
                        dcb.Flags = (dcb.Flags & ~0x70B3u) | 0x1011u;
                        dcb.StopBits = 0;
                        if (SetCommState(_portHandle, ref dcb))
                        {
                            // Configure port to return immediately from buffer within a certain timeout regardless of number of characters
                            err = SetTimeout(QuickTimeout);
                            // ComName is set only once the port is configured. err now holds
                            // SetTimeout's result, so a failed timeout setting reports an error
                            // while the handle stays open.
                            ComName = comPort;
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ComOpenFailed, "Could not configure port");                            
                        }
                    }
                    else
                    {
                        err.SetError(ErrorCodeEnum.ComOpenFailed, "Could not get state");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the port is treated as not open.
                SystemLogger.Exception(_logger, "InitSession", ex);
                err.SetError(ErrorCodeEnum.ComOpenFailed, string.Format("Could not open {0}", comPort));
                _portHandle = IntPtr.Zero;
                ComName = String.Empty;
            }
            return err;
        }

        public override ERR CloseSession()
        {
            try
            {
                if (_portHandle != IntPtr.Zero)
                {
                    CloseHandle(_portHandle);
                }
            }
            finally
            {
                // The finally clears the handle and name even if CloseHandle throws; a second call
                // skips CloseHandle because the handle is then zero.
                _portHandle = IntPtr.Zero;
                ComName = String.Empty;
            }
            return new ERR();
        }

   

        public override StringResponse SendCommand(string command, TimeSpan timeout)
        {
            // SetTimeout runs first, and if it fails nothing is written. The reply text goes into
            // Raw, and Response stays empty here.
            var response = new StringResponse(SetTimeout(timeout), string.Empty);
            
            if (!response.Error.IsAnError)
            {            
                var writeErr = Write(command);
                if (writeErr.IsAnError)
                {
                    response = new StringResponse(writeErr, String.Empty);
                }
                else
                {
                    // Read() waits for the reply up to the read timeout just set, and reads once
                    // more if the text does not yet end on '>'.
                    var read = Read();
                    if (read.Item2.IsAnError)
                    {
                        response = new StringResponse(read.Item2, String.Empty);
                    }
                    else
                    {
                        response = new StringResponse(new ERR(), read.Item1);
                    }
                }
            }
            return response;
        }

        public override DataResponse SendCommand(string command, int length, TimeSpan timeout)
        {
            var response = new DataResponse(SetTimeout(timeout), string.Empty);
            if (!response.Error.IsAnError)
            {
                var start = DateTime.Now;
                var writeErr = Write(command);
                if (writeErr.IsAnError)
                {
                    response = new DataResponse(writeErr, String.Empty);
                }
                else
                {
                    // With SHA-1 the device sends 41 check bytes, 40 hex characters plus one byte;
                    // otherwise it sends a 4-byte checksum. Five more bytes follow in both cases.
                    // For length 1000 that is 1046 bytes with SHA-1 and 1009 without.
                    int checkSumLength = (UseSha1 ? 41 : 4);
                    var downLoadLength = length + checkSumLength + 5;
                    // readLength true makes Read top up a short read until that exact count has
                    // arrived, with up to 10 extra reads.
                    var read = Read(downLoadLength, true);
                    if (read.Item3.IsAnError)
                    {
                        response = new DataResponse(read.Item3, string.Empty);
                    }
                    else if (read.Item2 != downLoadLength)
                    {                        
                        // A short read is an InvalidData error and Data stays null; SetError marks
                        // the ERR that SetTimeout returned, which this response holds.
                        var eString = $"Wrong data size expected [{downLoadLength}] recieved [{read.Item2}]";
                        response.Error.SetError(ErrorCodeEnum.InvalidData, eString);
                        SystemLogger.Fatal(_logger, eString); 
                        _length++;
                    }
                    else
                    {
                        // Only the first length bytes become Data; the check bytes and the trailer
                        // after them are dropped.
                        var cleanData = read.Item1.Take(length).ToArray();
                        if (IsValidDownLoad(read.Item1, length))
                        {                            
                            response.Data = cleanData;
                            _succeeded++;
                        }
                        else
                        {
                            const string raw = "Bad Checksum";
                            response.Error.SetError(ErrorCodeEnum.CheckSumError, raw);
                            SystemLogger.Fatal(_logger, raw);  
                            _checkSum++;
                        } 
                    }
                }
                var span = (DateTime.Now - start);               
            }
            return response;
        }

        /// <summary>
        /// Checks the first length bytes against what follows them. With UseSha1, their hex digest
        /// from Sha1Key.GetHash is compared to the next 40 bytes read as ASCII, ignoring case.
        /// Otherwise ComPortBase.GetCheckSum(data, length) is compared with CalculateCheckSum of
        /// the payload.
        /// </summary>
        private bool IsValidDownLoad(byte[] data, int length)
        {
            var retData = false;
            var responseData = data.Take(length).ToArray();
            if (UseSha1)
            {
                var sha1 = Common.Sha1Key.GetHash(responseData);
                var value = Encoding.ASCII.GetString(data.Skip(length).Take(40).ToArray());
                retData = sha1.Equals(value, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                var checksum = ComPortBase.GetCheckSum(data, length);
                var calcChecksum = ComPortBase.CalculateCheckSum(responseData);
                retData = (checksum == calcChecksum);
            }
           
            return retData;
        }

        /// <summary>
        /// Uploads a payload with a check appended, in chunks, then waits for the device's reply
        /// and passes it to ComPortBase.CheckNack.
        /// </summary>
        public override StringResponse SendBytes(byte[] firmwareByteArray)
        {
            var writeError = new StringResponse(new ERR(), String.Empty);

            var byteArray = new List<byte>(firmwareByteArray);
            if (UseSha1)
            {
                // SHA-1 mode appends the lowercase hex digest of the payload and a zero byte, so a
                // 20000-byte payload becomes 20041 bytes.
                byteArray.AddRange(Encoding.UTF8.GetBytes(Common.Sha1Key.GetHash(byteArray.ToArray()).ToLower()));
                byteArray.Add(0); // add null terminated
            }
            else
            {
                // Otherwise the payload's checksum is appended as BitConverter bytes, in the
                // machine's byte order.
                var checkSum = ComPortBase.CalculateCheckSum(firmwareByteArray);
                byteArray.AddRange(BitConverter.GetBytes(checkSum));
            }


            var index = 0;
            var start = DateTime.Now;
            while (index < byteArray.Count)
            {
                // Chunks hold at most 7600 bytes with a 10 ms pause between them, so 20041 bytes
                // go out as 7600, 7600 and 4841. A failed write stops the loop, and its error is
                // returned without reading a reply.
                var bytes = byteArray.Skip(index).Take(7600).ToArray();
                var writeErr = Write(bytes);
                if (writeErr.IsAnError)
                {
                    writeError = new StringResponse(writeErr, String.Empty);
                    break;
                }
                index = index + bytes.Length;
                Thread.Sleep(10);
            }
            var span = (DateTime.Now - start);           
            if (!writeError.Error.IsAnError)
            {
                var readMore = true;
                var attempt = 0;
                while (readMore)
                {
                    // Up to 10 reads, each after a 750 ms pause, stop at the first non-empty
                    // reply, so the sleeps alone add up to 7.5 s when nothing comes. Each attempt
                    // replaces the response, so an earlier read error is dropped if a later read
                    // returns text.
                    Thread.Sleep(750);
                    var read = Read();
                    writeError = new StringResponse(read.Item2,read.Item1);
                    attempt++;
                    readMore = string.IsNullOrEmpty(writeError.Raw) && attempt < 10;
                }
                ComPortBase.CheckNack(writeError.Error, writeError.Raw, "SendBytes");                
            }

            return writeError;
        }

        private ERR SetTimeout(TimeSpan timeout)
        {
            var err = new ERR();
            try
            {
                // Does nothing when no handle is open or when the timeout equals _lastTimeout,
                // which stays zero, so a zero timeout keeps the previous setting. Otherwise the
                // total read timeout becomes the timeout plus 1000 ms, so 2 s gives 3000 ms.
                // Convert.ToUInt32 throws for negative or too large values, and the catch reports
                // that as ComUnreachable.
                if (IsValid && _lastTimeout != timeout)
                {
                    _timeouts.ReadTotalTimeoutConstant = Convert.ToUInt32(timeout.TotalMilliseconds) + 1000;
                    if (!SetCommTimeouts(_portHandle, ref _timeouts))
                    {
                        err.SetError(ErrorCodeEnum.ComUnreachable, "Could not set timeouts");
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "SetTimeout", ex);
                err.SetError(ErrorCodeEnum.ComUnreachable, "Could not set timeouts");
            }
            return err;
        }

        public ERR Write(string data)
        {
            return Write(Encoding.UTF8.GetBytes(data));
        }

        public ERR Write(byte[] data)
        {
            var err = new ERR();
            try
            {
                int bytes;
                // A zero handle or a write timeout makes WriteFile return false, which is reported
                // as ComUnreachable.
                if (!WriteFile(_portHandle, data, data.Length, out bytes, 0))
                {
                    err.SetError(ErrorCodeEnum.ComUnreachable, "Write Failed");
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Write", ex);
                err.SetError(ErrorCodeEnum.ComUnreachable, "Write Failed");
            }
            return err;
        }

        private Tuple <string, ERR> Read()
        {
            // Text replies are read into a 100000-byte buffer with no length target, so reading
            // ends on the read timeouts or on the '>' check in Read(int, bool). On error the text
            // is empty.
            var tuple = Read(100000, false);
            var value = string.Empty;
            if (!tuple.Item3.IsAnError)
            {               
                // UseOldEncoding maps each byte to the char of the same value, so bytes above 127
                // become Latin-1 characters instead of being decoded as UTF-8 sequences.
                if (UseOldEncoding)
                {
                    var sb = new StringBuilder();
                    foreach (var bytes in tuple.Item1.Take(tuple.Item2))
                    {
                        sb.Append((char)bytes);
                    }
                    value = sb.ToString();
                }
                else
                {
                    value = Encoding.UTF8.GetString(tuple.Item1, 0, tuple.Item2);
                }
            }
                        
            return new Tuple<string, ERR>(value,tuple.Item3);
        }

        /// <summary>
        /// Returns the buffer, the number of bytes read into it and the error; only the first Item2
        /// bytes of Item1 hold data.
        /// </summary>
        private Tuple<byte[], int, ERR> Read(int length, bool readLength)
        {
            var err = new ERR();
            var data = (byte[]) null;
            var totalBytesRead = 0;
            try
            {
                data = new byte[length];
                if (!ReadFile(_portHandle, data, data.Length, out totalBytesRead, 0))
                {
                    err.SetError(ErrorCodeEnum.ComTimeout, "Read Failed");
                }

                // A read that returns nothing is tried once more after 20 ms; this second read
                // fills the buffer from its start again.
                if (totalBytesRead == 0)
                {
                    Thread.Sleep(20);
                    if (!ReadFile(_portHandle, data, data.Length, out totalBytesRead, 0))
                    {
                        err.SetError(ErrorCodeEnum.ComTimeout, "Read Failed");
                    }
                }                          
                // Tops up a short fixed-length read with up to 10 more ReadFile calls, each asking
                // for exactly the missing bytes and appending them. A call that returns 0 bytes
                // still uses a try, and a failed call stops the loop with ComTimeout.
                if (readLength && totalBytesRead < length)
                {                  
                    var bytesRead2 = totalBytesRead;
                    var try2 = 0;
                    while (bytesRead2 < length && try2 < 10)
                    {
                        var data2 = new byte[length - bytesRead2];
                        var bytesRead3 = 0;
                        var readResult2 = ReadFile(_portHandle, data2, data2.Length, out bytesRead3, 0);
                        if (readResult2)
                        {
                            for (var j = 0; j < bytesRead3; j++)
                            {
                                data[bytesRead2 + j] = data2[j];

                            }
                            bytesRead2 += bytesRead3;
                            try2++;
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ComTimeout, "Read Failed");
                            break;
                        }
                    }
                    totalBytesRead = bytesRead2;
                }
                else if (!readLength)
                {
                    // For text, a reply whose last byte is not '>' counts as unfinished, so one
                    // more read of up to 1000 bytes is appended. No further reads follow even if
                    // '>' is still missing, and an empty first read is left as is.
                    if (totalBytesRead > 0 && data[totalBytesRead - 1] != _lastChar)
                    {
                        var data2 = new byte[1000];
                        var bytesRead3 = 0;
                        var readResult2 = ReadFile(_portHandle, data2, data2.Length, out bytesRead3, 0);
                        if (readResult2)
                        {
                            for (var j = 0; j < bytesRead3; j++)
                            {
                                data[totalBytesRead + j] = data2[j];
                            }
                            totalBytesRead += bytesRead3;
                        }
                        else
                        {
                            err.SetError(ErrorCodeEnum.ComTimeout, "Read Failed");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as ComTimeout; the buffer and the count reached so far
                // are still returned.
                SystemLogger.Exception(_logger, "Read", ex);
                err.SetError(ErrorCodeEnum.ComTimeout, "Read Failed");
            }
            return new Tuple<byte[], int, ERR>(data, totalBytesRead, err);
        }

        /// <summary>
        /// The enums are marshaled as 32-bit values to match the native DWORD parameters.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(String fileName, [MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
                                              [MarshalAs(UnmanagedType.U4)] FileShare fileShare, IntPtr securityAttributes,
                                              [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, int flags,
                                              IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        private static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport("kernel32.dll")]
        private static extern bool SetCommState(IntPtr hFile, [In] ref DCB lpDCB);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

        /// <summary>
        /// The overlapped pointer is declared as an int and passed as 0 by every call here,
        /// matching the synchronous handle from CreateFile.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead,
                                            out int lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite,
                                             out int lpNumberOfBytesWritten, int lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PurgeComm(IntPtr hFile, int dwFlags);

        #region Nested type: COMMTIMEOUTS

        /// <summary>
        /// Field order follows the native COMMTIMEOUTS, with all times in milliseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        #endregion

        #region Nested type: DCB

        /// <summary>
        /// The native DCB ends at wReserved1; the per-bit fields after it are managed copies, so
        /// the driver sees their settings only through Flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DCB
        {
            public int DCBlength;
            public uint BaudRate;
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public sbyte XonChar;
            public sbyte XoffChar;
            public sbyte ErrorChar;
            public sbyte EofChar;
            public sbyte EvtChar;
            public ushort wReserved1;
            public uint fBinary;
            public uint fParity;
            public uint fOutxCtsFlow;
            public uint fOutxDsrFlow;
            public uint fDtrControl;
            public uint fDsrSensitivity;
            public uint fTXContinueOnXoff;
            public uint fOutX;
            public uint fInX;
            public uint fErrorChar;
            public uint fNull;
            public uint fRtsControl;
            public uint fAbortOnError;
        }
        #endregion

    }
}
