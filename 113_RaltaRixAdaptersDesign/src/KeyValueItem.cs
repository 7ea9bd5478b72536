/*
 * Holds a mutable name and value string pair; the parameterless constructor leaves both null.
 */
namespace RaltaRix.Adapters.Design
{
	public class KeyValueItem
	{
		#region Constructor

		public KeyValueItem() { }

		public KeyValueItem(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		#endregion

		#region Properties

		public string Name { get; set; }
		public string Value { get; set; }

		#endregion
	}
}
