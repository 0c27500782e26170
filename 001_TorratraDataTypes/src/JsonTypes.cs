namespace Torratra.DataTypes
{
    /// <summary>
    /// Codes are grouped by hundreds: 0 and 1 are not real faults, 1xx cover communication and
    /// mapped exceptions, 2xx files and data, 3xx libraries, protocol and firmware. Values are
    /// explicit, so reordering lines keeps every code.
    /// </summary>
    public enum ErrorCodeEnum
    {
        InvalidInputData = 202,
        NotAnError = 0,
        TestError = 1,
        InvalidCommmand = 100,
        ComTimeout = 101,
        ComOpenFailed = 102,
        ComCloseFailed = 103,
        ComUnreachable = 104,
        ComBusy = 105,
        ComUnknown = 106,
        IncorrectResponse = 107,
        SendCommandFailed = 108,
        PinLocked = 109,
        ConnectionCancelled = 110,
        InterlocksTripped = 111,
        RenameFailed = 112,
        DeleteFailed = 113,
        PermanentComFailure = 120,
        UnauthorizedAccessException = 121,
        ArgumentOutOfRangeException = 122,
        ArgumentException = 123,
        InvalidOperationException = 124,

        
        FilePathInvalid = 200,
        DataIsNullOrEmpty = 201,
        UploadLibrary = 202,
        InvalidData = 203,
        ActionAborted = 204,


        GeneralExpection = 300,
        ListUserLibraryFailed = 301,
        ListStjLibraryFailed = 302,
        ListUserLibraryContentsFailed = 303,
        ListLibraryMatchesFailed = 304,
        ListRecentAcquisitionsFailed = 305,
        CheckSumError = 306,
        TooManyRetrys = 307,
        JsonParse = 308,
        NoMatchFound = 309,
        ResponseContainsEmptyList = 310,
        InvalidFirmware = 311,
        LisStjDirectory = 312,
        A5VersionError = 313,
        RestartRequired = 314,
        DuplicateData = 315,
        UnknownDevice = 316,
        FirmwareUpdateError = 317
    }

    /// <summary>
    /// Enable is 0 and is the default for an unset value.
    /// </summary>
    public enum EnableDisable
    {
        Enable,
        Disable
    }
}
