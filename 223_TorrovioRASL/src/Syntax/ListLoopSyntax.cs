/*
 * Branching node for the list-loop keyword, bound to the RaltaRix ListLoop control type.
 */
using System;
using System.Collections.Generic;
using Torrovio.RASL;
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using RaltaRix.Controls;

namespace Torrovio.RASL.Syntax
{
    public class ListLoopSyntax : BaseBranchingSyntax
    {
        public ListLoopSyntax(ParameterListSyntax inputs, BodySyntax body) : base(new KeywordSyntax(Keyword.ListLoop), inputs, body)
        {
        }

        public override Type ConnectableHostType => typeof(global::RaltaRix.Controls.ListLoop);
        /// <summary>
        /// Takes the single input List and exposes the events ItemYielded, Break and Completed.
        /// </summary>
        public override IEnumerable<string> InputPropertyNames => ["List"];
        public override IEnumerable<string> EventNames => ["ItemYielded", "Break", "Completed"];
    }
}
