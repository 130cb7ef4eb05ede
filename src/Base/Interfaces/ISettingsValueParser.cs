/*
 * Contract for reading settings by key as strings, with or without a default, as booleans or
 * optional integers, and testing a key's presence.
 */
namespace MideZa.Connectors.Model.Base.Interfaces
{
    public interface ISettingsValueParser
    {
        string GetValueFromSettings(string key, string defaultValue);
        string GetValueFromSettings(string key);
        bool GetBoolValueFromString(string key);
        int? GetIntegerValueFromSettings(string key);
        bool Exist(string key);
    }
}
