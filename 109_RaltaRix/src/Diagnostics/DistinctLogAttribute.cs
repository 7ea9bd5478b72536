/*
 * Assembly-level attribute holding one flag, UseStudioSettings. It is true with no arguments and
 * otherwise takes the given value.
 */
namespace RaltaRix.Diagnostics
{
	[System.AttributeUsage(System.AttributeTargets.Assembly)]
	public class DistinctLogAttribute : System.Attribute
	{
		public bool UseStudioSettings { get; private set; }
		
		public DistinctLogAttribute()
			: base()
		{
			UseStudioSettings = true;
		}
		
		public DistinctLogAttribute(bool useStudioSettings)
			: base()
		{
			UseStudioSettings = useStudioSettings;
		}
	}
}
