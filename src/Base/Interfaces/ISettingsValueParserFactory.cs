/*
 * Contract for wrapping a settings dictionary in a value parser.
 */
using System.Collections.Generic;

namespace MideZa.Connectors.Model.Base.Interfaces
{
    public interface ISettingsValueParserFactory
    {
        ISettingsValueParser Create(IDictionary<string, object> settings);
    }
}
