/*
 * Declares an empty class with only a default constructor; it holds no state and does nothing.
 */
using System.Drawing.Design;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation
{
	public class ExecutionHost
	{
		public ExecutionHost()
		{
		}
	}
}
