using System.Collections.Generic;

namespace MideZa.Connectors.ArgumentsParser.Interfaces.Model
{
    /// <summary>
    /// The arguments a connector accepts, in the order of its arguments file.
    /// </summary>
    public interface IArgumentEntriesContainer : IEnumerable<ArgumentEntry>
    {
        /// <summary>
        /// The argument with this name in any case, or null.
        /// </summary>
        ArgumentEntry Find(string name);
    }
}
