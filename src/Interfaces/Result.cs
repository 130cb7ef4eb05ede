using MideZa.Connectors.Services.Errors;

namespace MideZa.Connectors.Interfaces
{
    /// <summary>
    /// The outcome of a connection: its code and, for an error, its message.
    /// </summary>
    public class Result
    {
        public ResultCode Code { get; }
        public string Message { get; }

        public Result(ResultCode code, string message = null)
        {
            Code = code;
            Message = message;
        }
    }
}
