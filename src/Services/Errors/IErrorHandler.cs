/*
 * Contract for reporting an error by ResultCode, returning the exception to throw, and listing the
 * codes reported so far.
 */
using System.Collections.Generic;
using MideZa.Connectors.Services.Errors.Helpers;

namespace MideZa.Connectors.Services.Errors
{
    public interface IErrorHandler
    {
        IEnumerable<ResultCode> Errors { get; }

        InternalExecutionException ThrowError(ResultCode errorCode, params object[] arguments);
    }
}
