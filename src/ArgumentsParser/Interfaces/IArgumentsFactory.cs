/*
 * Contract for building a connector's argument entries from an arguments file location.
 */
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.ArgumentsParser.Interfaces
{
    public interface IArgumentsFactory
    {
        IArgumentEntriesContainer Create(string argumentsFileLocation);
    }
}
