/*
 * Turns a ResultCode and its arguments into a logged message and an InternalExecutionException,
 * and keeps every reported code in the order it was reported. Callers write "throw
 * _errorHandler.ThrowError(...)", as ParametersParser does, so the thrown exception carries the
 * formatted message. Errors exposes the list instance itself, so a caller holding it sees codes
 * that are added later.
 */
using System.Collections.Generic;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Services.Errors
{
    /// <summary>
    /// Records each error and logs its message; the exception is returned, so that the caller
    /// decides whether to throw it.
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Templates filled with the arguments in the order the callers pass them.
        /// </summary>
        private static readonly Dictionary<ResultCode, string> Messages = new Dictionary<ResultCode, string>
        {
            [ResultCode.UnknownException] = "Unknown error: {0}",
            [ResultCode.MissingArgument] = "Missing argument: {0}",
            [ResultCode.ListIsEmpty] = "The {0} is empty",
            [ResultCode.ItemNotFoundInAList] = "The {0} was not found in {1}",
            [ResultCode.DataReceivingError] = "Error receiving the {0}",
            [ResultCode.WrongResponseError] = "Wrong response: {0}",
            [ResultCode.NoRequiredDataInResponse] = "'{0}' was not found in {1}",
            [ResultCode.UnexpectedValueError] = "Unexpected value '{0}' for {1}",
            [ResultCode.AuthenticationError] = "Authentication failed: wrong user name or password",
            [ResultCode.ICALaunchError] = "Cannot launch '{0}': {1}",
            [ResultCode.BadFormat] = "'{0}' is not in the format of {1}",
            [ResultCode.StoreDataError] = "'{0}' is missing in {1}",
            [ResultCode.NoData] = "No data in the {0}",
            [ResultCode.CannotRetrieveData] = "Cannot retrieve data: {0}",
            [ResultCode.InvalidValue] = "Invalid value '{0}' for {1}",
            [ResultCode.GeneralFileSystemError] = "File system error '{0}' while {1}",
            [ResultCode.Rdp_LogonError] = "The RDP session could not log on or ended with an error",
            [ResultCode.Rdp_FatalClientError] = "The RDP client failed: {0}"
        };

        private readonly ILogger _logger;
        /// <summary>
        /// Duplicates are kept, so a code reported twice appears twice.
        /// </summary>
        private readonly List<ResultCode> _errors = new List<ResultCode>();

        public IEnumerable<ResultCode> Errors => _errors;

        public ErrorHandler(ILogger logger)
        {
            _logger = logger;
        }

        public InternalExecutionException ThrowError(ResultCode errorCode, params object[] arguments)
        {
            // The code is recorded before formatting, so it stays in Errors even if the formatting
            // throws.
            _errors.Add(errorCode);
            // Only codes that have a template may be passed; Success and ConnectionCancelled have
            // none and would raise KeyNotFoundException. If a template uses more placeholders than
            // the arguments supply, string.Format throws FormatException; extra arguments are
            // ignored. For example, InvalidValue with "/foo" and "an argument of this connector"
            // gives "Invalid value '/foo' for an argument of this connector".
            string message = string.Format(Messages[errorCode], arguments);
            // With MissingArgument and "the value of /x", the log line reads "Error
            // MissingArgument: Missing argument: the value of /x", after the logger's timestamp.
            _logger.Log($"Error {errorCode}: {message}");
            // The exception holds only the message; the code is available from Errors.
            return new InternalExecutionException(message);
        }
    }
}
