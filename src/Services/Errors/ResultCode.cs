/*
 * Exit codes are the members' positions counted from Success = 0, so inserting or reordering
 * members changes the numbers the program returns.
 */
namespace MideZa.Connectors.Services.Errors
{
    /// <summary>
    /// The program's exit codes; Success is 0.
    /// </summary>
    public enum ResultCode
    {
        Success = 0,
        ConnectionCancelled,
        UnknownException,
        /// <summary>
        /// MissingArgument is 3 and InvalidValue is 16; Rdp_FatalClientError, the last member, is
        /// 19.
        /// </summary>
        MissingArgument,
        ListIsEmpty,
        ItemNotFoundInAList,
        DataReceivingError,
        WrongResponseError,
        NoRequiredDataInResponse,
        UnexpectedValueError,
        AuthenticationError,
        ICALaunchError,
        BadFormat,
        StoreDataError,
        NoData,
        CannotRetrieveData,
        InvalidValue,
        GeneralFileSystemError,
        Rdp_LogonError,
        Rdp_FatalClientError
    }
}
