namespace MideZa.Connectors.ArgumentsParser.Interfaces.Model
{
    /// <summary>
    /// One argument that a connector accepts: a switch stands alone, any other takes a value.
    /// </summary>
    public class ArgumentEntry
    {
        public string Name { get; }
        public bool IsSwitch { get; }
        public string Description { get; }

        public ArgumentEntry(string name, bool isSwitch, string description)
        {
            Name = name;
            IsSwitch = isSwitch;
            Description = description;
        }
    }
}
