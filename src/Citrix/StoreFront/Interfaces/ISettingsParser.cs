/*
 * Contract for turning parsed arguments into StoreFront Settings.
 */
using System.Collections.Generic;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Interfaces
{
    public interface ISettingsParser
    {
        Settings Parse(IDictionary<string, object> arguments);
    }
}
