/*
 * Groups a fitting can belong to: Header, Body, or Unknown.
 */
namespace RaltaRix.Automation
{
	public enum FittingGroup
	{
		Header,
		Body,
		Unknown,
	}

}
