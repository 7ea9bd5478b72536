/*
 * Declares an empty BaseWrapper subclass that adds no members of its own.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers;

public class HtmlFormElement2Wrapper : BaseWrapper
{
}
