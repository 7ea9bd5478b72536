/*
 * Holds a settable pair of name and value strings; the parameterless constructor leaves both null
 * until they are assigned.
 */
namespace RaltaRix.Adapters.Design.UserControls
{
    public class KeyValueItem
    {
        public KeyValueItem()
        {
        }
        public KeyValueItem(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
