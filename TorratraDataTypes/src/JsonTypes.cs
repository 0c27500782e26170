/*
 * Error codes grouped by range: 0 for no error and 1 for a test, the 100s for communication and
 * device failures, the 200s for invalid input, files and data, and the 300s for general, library,
 * checksum and firmware failures. Several names share one number, such as NoError with NotAnError
 * and CODE_300 with GeneralException, so the numeric value, not the name, identifies an error.
 */
namespace Torratra.DataTypes
{
    public enum ErrorCodeEnum
    {
        /// <summary>
        /// Declared first but valued 214, after FlatLineIntensity at 213; each number here is
        /// explicit, so declaration order does not set it.
        /// </summary>
        InvalidInputData = 214,
        NotAnError = 0,
        NoError = NotAnError,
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
        INSTRUMENT_HARDWARE_ERROR = 125,
        /// <summary>
        /// Alias for InterlocksTripped, so it is 111 rather than following 125; no member has 126.
        /// </summary>
        DEVICE_INTERLOCK_SAFETY_SWITCH_OPEN = InterlocksTripped,
        ExceptionDisconnect = 127,
        DisableDataCollectionAlreadyOn = 128,

        
        FilePathInvalid = 200,
        DataIsNullOrEmpty = 201,
        UploadLibrary = 202,
        InvalidData = 203,
        ActionAborted = 204,
        USER_CANCELLED = 205,
        FILE_CONTENTS_EMPTY = 206,
        CAUGHT_EXCEPTION_ERROR = 207,
        UNCAUGHT_ERROR = 208,
        NULL_POINTER_PASSED = 209,
        ErrorNullParameter = 210,
        NullObject = 211,
        EmptySpectrum = 212,
        SpectrumEmpty = EmptySpectrum,
        FlatLineIntensity = 213,


        GeneralExpection = 300,
        GeneralException = GeneralExpection,
        CODE_300 = GeneralExpection,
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
        FirmwareUpdateError = 317,
        FirmwareOutOfSync = 318
    }

    /// <summary>
    /// Enable is 0 and the default; Disable is 1.
    /// </summary>
    public enum EnableDisable
    {
        Enable,
        Disable
    }
}
