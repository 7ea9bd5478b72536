/*
 * Window designer subclass that reports Grid as the control type it designs.
 */
namespace RaltaRix.Adapters.LegaSuite.Design;

using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

public class LSListBoxDesigner : WindowDesigner
{
	public override Type GetControlType() => typeof (Grid);
}
