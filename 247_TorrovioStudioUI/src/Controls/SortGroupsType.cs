namespace Torrovio.Studio.UI.Controls
{
	/// <summary>SortGroupsType is the enum which stores the sortGroups type i.e. None, Alphabetic, Custom.</summary>
	public enum SortGroupsType
	{
		/// <summary>For the categories descending order is used.</summary>
		None,
		/// <summary>For the Categories Alphabetical order is used.</summary>
		Alphabetic,
		/// <summary>Only for internal use where we can personalize the categories.</summary>
		Custom
	}
}
