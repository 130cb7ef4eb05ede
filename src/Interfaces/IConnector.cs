using System;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.Interfaces
{
    /// <summary>
    /// A connector that is named on the command line, does its work in Connect and ends with a
    /// result.
    /// </summary>
    public interface IConnector : IDisposable
    {
        string Name { get; }
        ConnectorState State { get; }
        IArgumentEntriesContainer AvailabeArguments { get; }

        event StateChangedEventHandler ConnectorStateChanged;

        Result Connect(string[] arguments);
    }
}
