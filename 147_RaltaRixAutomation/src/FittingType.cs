/*
 * Fitting kinds: header, body, exception and key, with Header as the zero default.
 */
using System;
namespace RaltaRix.Automation
{
	public enum FittingType
	{
		Header,
		Body,
		Exception,
		Key
	}

}
