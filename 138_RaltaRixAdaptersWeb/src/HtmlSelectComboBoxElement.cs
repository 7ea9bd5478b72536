/*
 * Select element exposed as a combo box target; all behaviour comes unchanged from
 * HtmlSelectElement.
 */
#define USE_TRACE

using System.Windows.Forms;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix;
using RaltaRix.Utility;

namespace RaltaRix.Adapters.Web
{
	public class HtmlSelectComboBoxElement : HtmlSelectElement, IComboBoxTarget
	{
	}
}
