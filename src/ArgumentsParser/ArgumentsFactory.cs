using System.Linq;
using System.Reflection;
using System.Xml;
using MideZa.Connectors.ArgumentsParser.Interfaces;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;

namespace MideZa.Connectors.ArgumentsParser
{
    /// <summary>
    /// Reads an arguments file embedded in the program: argument elements with a name, an
    /// optional switch flag and a description.
    /// </summary>
    public class ArgumentsFactory : IArgumentsFactory
    {
        public IArgumentEntriesContainer Create(string argumentsFileLocation)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string resourceName = assembly.GetManifestResourceNames().Single(x => x.EndsWith(argumentsFileLocation));

            var document = new XmlDocument { XmlResolver = null };
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                document.Load(stream);
            }

            return new ArgumentEntriesContainer(document.SelectNodes("/arguments/argument").OfType<XmlElement>()
                .Select(x => new ArgumentEntry(x.GetAttribute("name"), x.GetAttribute("switch") == "true", x.GetAttribute("description"))));
        }
    }
}
