/*
 * Holds a connector's argument entries and looks one up by name, ignoring case, while enumeration
 * yields them in the order they were given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.ArgumentsParser
{
    public class ArgumentEntriesContainer : IArgumentEntriesContainer
    {
        private readonly List<ArgumentEntry> _entries;

        public ArgumentEntriesContainer(IEnumerable<ArgumentEntry> entries)
        {
            // ToList runs a lazy sequence, such as the factory's XML projection, once here rather
            // than on every Find or enumeration.
            _entries = entries.ToList();
        }

        public ArgumentEntry Find(string name)
        {
            // The first match wins, so with duplicate names the earlier entry is returned; null
            // when none matches.
            return _entries.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<ArgumentEntry> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
