/*
 * Result wrappers for port calls. Each one carries the ERR it was built with and the raw reply
 * text, and each subclass adds a parsed value: bytes, an integer or a processed string.
 */
using Torratra.DataTypes;

namespace Torratra.Instruments.Connections
{
    public class DataResponse : ResponseBase
    {
        public DataResponse(ERR error, string raw) : base(error, raw)
        {
        }
        public byte[] Data { get; internal set; }
    }

    public class IntegerResponse : ResponseBase
    {
        public IntegerResponse(ERR error, string raw, string response, string command) : base(error, raw)
        {
            // Parsing happens only when the ERR shows no error, and otherwise Response stays 0.
            // Text that is not an integer marks the passed-in ERR with IncorrectResponse and sets
            // Response to int.MinValue.
            if (!error.IsAnError)
            {
                int temp;
                if (int.TryParse(response, out temp))
                {
                    Response = temp;
                }
                else
                {
                    var errorNew = string.Format("The value returned from [{0}] was not an integer [{1}]", command, response);
                    Error.SetError(ErrorCodeEnum.IncorrectResponse, errorNew);
                    Response = int.MinValue;
                }
            }
        }
        public int Response { get; private set; }
    }

    public class StringResponse : ResponseBase
    {
        public StringResponse(ERR error, string raw) : base( error, raw)
        {
            Response = string.Empty;
        }        
        public string Response { get; internal set; }
    }

    public abstract class ResponseBase
    {
        public ResponseBase(ERR error, string raw)
        {
            Error = error;
            Raw = raw;
        }
        public ERR Error { get; private set; }
        public string Raw { get; private set; }
    }
}
