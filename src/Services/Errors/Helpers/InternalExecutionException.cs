using System;

namespace MideZa.Connectors.Services.Errors.Helpers
{
    /// <summary>
    /// An error that the connector has already recorded; it ends the run with that error's code.
    /// </summary>
    public class InternalExecutionException : Exception
    {
        public InternalExecutionException(string message)
            : base(message)
        {
        }
    }
}
