using System;
using System.Collections.Generic;
using MideZa.Connectors.Model.Base.Interfaces;

namespace MideZa.Connectors.Model.Base
{
    public class SettingsValueParser : ISettingsValueParser
    {
        #region Fields and Properties

        private readonly IDictionary<string, object> _settings;

        #endregion

        #region Constructors

        public SettingsValueParser(IDictionary<string, object> settings)
        {
            _settings = settings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get string value from connection settings
        /// </summary>
        /// <param name="key">Key from connection settings</param>
        /// <param name="defaultValue">Is used if key does not exist in connection settings</param>
        /// <returns>Value as string</returns>
        public string GetValueFromSettings(string key, string defaultValue)
        {
            // A present key with a null value gives null, not the default.
            return _settings.TryGetValue(key, out var value) ? value?.ToString() : defaultValue;
        }

        /// <summary>
        /// Get string value from connection settings
        /// </summary>
        public string GetValueFromSettings(string key)
        {
            return GetValueFromSettings(key, null);
        }

        /// <summary>
        /// Get Bool value from connection settings
        /// </summary>
        public bool GetBoolValueFromString(string key)
        {
            var val = _settings.TryGetValue(key, out var value) ? value?.ToString() : null;
            // Missing or null gives false; any text other than "true"/"false" (case-insensitive)
            // makes Convert throw FormatException.
            return Convert.ToBoolean(val);
        }

        /// <summary>
        /// Get int value from connection settings
        /// </summary>
        public int? GetIntegerValueFromSettings(string key)
        {
            if (!_settings.TryGetValue(key, out var val)) return null;
            // Missing, null or non-numeric values all give null.
            return int.TryParse(val?.ToString(), out int result) ? result : (int?)null;
        }
        
        public bool Exist(string key)
        {
            return _settings.ContainsKey(key);
        }

        #endregion
    }
}
