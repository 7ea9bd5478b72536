/*
 * Kinds of link between connectables; BadLink comes first, so it is the zero default value.
 */
namespace RaltaRix.Automation
{
	public enum ConnectionType
	{
		BadLink,
		EventLink,
		PropagationLink,
		PropertyLink,
		DecisionEventLink
	}

}
