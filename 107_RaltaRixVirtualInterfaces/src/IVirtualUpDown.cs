/*
 * Declares getters and setters for an up-down control's integer minimum, maximum and current
 * value, each taking the target ObjectUri by reference.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;

	[GuidAttribute( "A3B4C2A8-1A52-4a32-9785-F31464D6133C" )]
	public interface IVirtualUpDown : IVirtualControl
	{
		int GetMaximum( ref ObjectUri o );
		void SetMaximum( ref ObjectUri o, int value );
		int GetMinimum( ref ObjectUri o );
		void SetMinimum( ref ObjectUri o, int value );

		int GetValue( ref ObjectUri o );
		void SetValue( ref ObjectUri o, int value );
	}
}
