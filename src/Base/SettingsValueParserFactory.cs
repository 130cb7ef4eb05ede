/*
 * Each Create call returns a new SettingsValueParser over the dictionary it is given; Program
 * shares one factory between the RDP and StoreFront parsers.
 */
using System.Collections.Generic;
using MideZa.Connectors.Model.Base.Interfaces;

namespace MideZa.Connectors.Model.Base
{
    public class SettingsValueParserFactory : ISettingsValueParserFactory
    {
        public ISettingsValueParser Create(IDictionary<string, object> settings)
        {
            return new SettingsValueParser(settings);
        }
    }
}
