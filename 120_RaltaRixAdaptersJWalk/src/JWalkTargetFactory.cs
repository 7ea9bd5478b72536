/*
 * Swaps a plain window target for a JWalk list target when the window's class name matches. For an
 * IWindow request whose default target is an IWindow, the trimmed class name of its handle is
 * compared ignoring case, and the matching target is created through TargetContainer and bound to
 * the same handle.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.JWalk.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.JWalk
{
	[TargetFactory("JWList Factory", "sfcbase.dll")]
	public class JWalkTargetFactory : WindowsTargetFactory
	{
		private const string JWLISTBOX_CLASS = "JWLISTBOX";
		private const string JWLISTLIST_CLASS = "JWLISTLIST";

		[MemberVisibility(MemberVisibilityLevel.Family)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			IWindow window = null;

			if (targetType == typeof(IWindow)
				&& defaultTarget is IWindow )
			{
				IWindow defaultWindow = (IWindow) defaultTarget;
				string className =	WindowHelper.GetWindowClassName(defaultWindow.Handle).Trim();

				if(string.Equals(className, JWLISTBOX_CLASS, StringComparison.OrdinalIgnoreCase))
					window = (IWindow) this.TargetContainer.CreateTarget(typeof(JWListBoxTarget));
				else if(string.Equals(className, JWLISTLIST_CLASS, StringComparison.OrdinalIgnoreCase))
					window = (IWindow) this.TargetContainer.CreateTarget(typeof(JWListListTarget));
				
				if(window != null)
					window.Initialize(defaultWindow.Handle);
			}		

			// Null results for any other request type or class name.
			return (ITarget)window;
		}
	}
}
