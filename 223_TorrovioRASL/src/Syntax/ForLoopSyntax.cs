/*
 * Branching node for the for-loop keyword, bound to the RaltaRix ForLoop control type.
 */
using System;
using System.Collections.Generic;
using Torrovio.RASL;
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using RaltaRix.Controls;

namespace Torrovio.RASL.Syntax
{
    public class ForLoopSyntax : BaseBranchingSyntax
    {
        public ForLoopSyntax(ParameterListSyntax inputs, BodySyntax body) : base(new KeywordSyntax(Keyword.ForLoop), inputs, body)
        {
        }

        public override Type ConnectableHostType => typeof(global::RaltaRix.Controls.ForLoop);
        /// <summary>
        /// The inputs and events are fixed name lists, exposed to the branching base through these
        /// overrides.
        /// </summary>
        public override IEnumerable<string> InputPropertyNames => ["Initial", "Increment", "Limit"];
        public override IEnumerable<string> EventNames => ["Yielded", "Break", "Completed"];
    }
}
