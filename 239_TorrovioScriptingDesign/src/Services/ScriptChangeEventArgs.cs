/*
 * Carries the details of a script change to event handlers: the script's ID, its syntax trees
 * before and after, and the old Type, all fixed at construction.
 */
using System;
using Microsoft.CodeAnalysis;

namespace Torrovio.Scripting.Design.Services
{
    public class ScriptChangeEventArgs : EventArgs
    {
        public string ScriptId { get; }
        public SyntaxTree OldSyntaxTree { get; }
        public SyntaxTree NewSyntaxTree { get; }
        public Type OldType { get; }

        public ScriptChangeEventArgs(string scriptId, SyntaxTree oldSyntaxTree, SyntaxTree newSyntaxTree, Type oldType)
        {
            ScriptId = scriptId;
            OldSyntaxTree = oldSyntaxTree;
            NewSyntaxTree = newSyntaxTree;
            OldType = oldType;
        }
    }
}
