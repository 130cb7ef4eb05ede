using System.Collections.Generic;
using MideZa.Connectors.ArgumentsParser.Interfaces;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;
using MideZa.Connectors.Services.Errors;

namespace MideZa.Connectors.ArgumentsParser
{
    /// <summary>
    /// Turns "/name value" words, and "/name" alone for a switch, into values by the arguments'
    /// own names.
    /// </summary>
    public class ParametersParser : IParametersParser
    {
        private readonly IErrorHandler _errorHandler;

        public ParametersParser(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// A switch is stored as true. A value is the next word even when it starts with '/', as
        /// a Linux path does.
        /// </summary>
        public IDictionary<string, object> Parse(string[] words, IArgumentEntriesContainer arguments)
        {
            var result = new Dictionary<string, object>();

            for (var i = 0; i < words.Length; i++)
            {
                var entry = words[i].StartsWith("/") ? arguments.Find(words[i].Substring(1)) : null;
                if (entry == null)
                {
                    throw _errorHandler.ThrowError(ResultCode.InvalidValue, words[i], "an argument of this connector");
                }

                if (entry.IsSwitch)
                {
                    result[entry.Name] = true;
                    continue;
                }

                if (++i == words.Length)
                {
                    throw _errorHandler.ThrowError(ResultCode.MissingArgument, $"the value of /{entry.Name}");
                }

                result[entry.Name] = words[i];
            }

            return result;
        }
    }
}
