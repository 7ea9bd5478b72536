/*
 * Syntax node for whileLoop, mapped to the WhileLoop host type. It always has an empty parameter
 * list and no input properties, and exposes While, Do and Completed events.
 */
using System.Collections.Generic;
using Torrovio.Controls;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
	public class WhileLoopSyntax : BaseBranchingSyntax
	{
		public WhileLoopSyntax(BodySyntax body) : base(new KeywordSyntax(Keyword.WhileLoop), new ParameterListSyntax(), body)
		{
			
		}

		public override System.Type ConnectableHostType
		{
			get { return typeof(WhileLoop); }
		}

		public override IEnumerable<string> InputPropertyNames
		{
			get { return new string[] { }; }
		}

		public override IEnumerable<string> EventNames
		{
			get { return new[] { "While", "Do", "Completed" }; }
		}
	}
}
