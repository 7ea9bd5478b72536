namespace RaltaRix.Adapters.Virtual
{
	/// <summary>
	/// Where the designers of the virtual targets stand, for their [Designer] attributes: the namespace
	/// of the designer classes and the assembly that holds them, the one library.
	/// </summary>
	public static class VirtualDesignerDefinitions
	{
		public const string DESIGNERS_NAMESPACE = "RaltaRix.Adapters.Virtual.Design";

		public const string DESIGNER_REFERENCE = "Torrovio.Product";
	}
}
