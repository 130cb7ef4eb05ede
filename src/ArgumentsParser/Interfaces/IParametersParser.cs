/*
 * Contract for turning command-line words into values keyed by argument name, checked against the
 * accepted arguments.
 */
using System.Collections.Generic;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.ArgumentsParser.Interfaces
{
    public interface IParametersParser
    {
        IDictionary<string, object> Parse(string[] words, IArgumentEntriesContainer arguments);
    }
}
