/*
 * Exposes a single event, ObjectWindowFoundList, that carries no event data.
 */
using System;
namespace RaltaRix.Adapters.Siebel
{
	public interface ISiebelListObjectWindowElement
	{
		event EventHandler ObjectWindowFoundList;
	}
}
