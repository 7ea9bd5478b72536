/*
 * Defines the tree model every syntax class builds on. Leaves render text through ToString, nodes
 * keep ordered children in a SyntaxList, and the rendered source is the concatenation of all parts
 * in order. Whitespace and line breaks are ordinary SyntaxTrivia children, so formatting is edited
 * by inserting, removing or replacing those parts. SyntaxList sets each child's Parent on
 * insertion; the trivia and AddAfter helpers rely on it to find siblings. SyntaxList also inserts
 * separators: a space between two parts that both require one, and a comma plus space between
 * adjacent parameter declarations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public abstract class Syntax
    {
        /// <summary>
        /// Set by SyntaxList on insertion. The sibling-editing methods dereference it, so the item
        /// must already be in a list.
        /// </summary>
        public SyntaxNode Parent { get; internal set; }

        /// <summary>
        /// When an item being inserted and the item before it both return true, SyntaxList puts a
        /// space between them.
        /// </summary>
        public virtual bool RequiresSpace => false;

        protected Syntax()
        {
        }

        public int StartLine { get; set; }
        public int EndLine { get; set; }
        public void ReplaceLeadingTrivia(SyntaxTrivia trivia)
        {
            ReplaceLeadingTrivia(trivia.ToString());
        }

        /// <summary>
        /// Strips the leading trivia among this node's own children and the trivia siblings
        /// directly before it in Parent, then inserts one trivia with the given text in front of
        /// it. Example: parent parts [x, ' ', '\t', this] become [x, new trivia, this].
        /// </summary>
        public void ReplaceLeadingTrivia(string trivia)
        {
            // A snapshot array is iterated because the list changes during the loop. The scan
            // stops at the first non-trivia child.
            if (this is SyntaxNode node)
            {
                foreach (var child in node.SyntaxParts.ToArray())
                {
                    if (!(child is SyntaxTrivia))
                        break;
                    node.SyntaxParts.Remove(child);
                }
            }

            // Parent is dereferenced, and an item missing from Parent's parts raises
            // ApplicationException.
            int thisIndex = Parent.SyntaxParts.IndexOf(this);
            if (thisIndex == -1)
            {
                throw new ApplicationException("Syntax is not in parent's SyntaxParts.");
            }

            // Walks backwards; the index drops by one because each removal shifts this item one
            // place left.
            while (thisIndex > 0)
            {
                var previousSyntax = Parent.SyntaxParts[thisIndex - 1];
                if (!(previousSyntax is SyntaxTrivia))
                {
                    break;
                }

                Parent.SyntaxParts.RemoveAt(thisIndex - 1);
                thisIndex--;
            }

            // The index is looked up again, and the new trivia goes directly in front of this
            // item.
            thisIndex = Parent.SyntaxParts.IndexOf(this);
            var newTrivia = new SyntaxTrivia(trivia);
            Parent.SyntaxParts.Insert(thisIndex, newTrivia);
        }

        public void ReplaceTrailingTrivia(SyntaxTrivia trivia)
        {
            ReplaceTrailingTrivia(trivia.ToString());
        }
        /// <summary>
        /// Mirrors the leading version. It removes trailing trivia children, then the trivia
        /// siblings directly after this item, and inserts one trivia with the given text right
        /// after it.
        /// </summary>
        public void ReplaceTrailingTrivia(string trivia)
        {
            if (this is SyntaxNode node)
            {
                // Reversed snapshot, so the scan starts from the last child and stops at the first
                // non-trivia one.
                foreach (var child in Enumerable.Reverse(node.SyntaxParts.ToArray()))
                {
                    if (!(child is SyntaxTrivia))
                        break;
                    node.SyntaxParts.Remove(child);
                }
            }
            
            
            int thisIndex = Parent.SyntaxParts.IndexOf(this);
            if (thisIndex == -1)
            {
                throw new ApplicationException("Syntax is not in parent's SyntaxParts.");
            }

            // The index stays fixed because removing the next sibling pulls the following part
            // into the same slot. The bound check ends the loop at the end of the list.
            while (thisIndex < Parent.SyntaxParts.Count - 1)
            {
                var item = Parent.SyntaxParts[thisIndex + 1];
                if (!(item is SyntaxTrivia))
                {
                    break;
                }

                Parent.SyntaxParts.RemoveAt(thisIndex + 1);
            }

            thisIndex = Parent.SyntaxParts.IndexOf(this);
            var newTrivia = new SyntaxTrivia(trivia);
            Parent.SyntaxParts.Insert(thisIndex + 1, newTrivia);
        }

        public void AddAfter(Syntax newSyntax)
        {
            int thisIndex = Parent.SyntaxParts.IndexOf(this);
            Parent.SyntaxParts.Insert(thisIndex + 1, newSyntax);
        }
    }

    /// <summary>
    /// Child list of a SyntaxNode. Add and Insert both go through InsertItem, so the separator and
    /// Parent rules apply on every path.
    /// </summary>
    public class SyntaxList : Collection<Syntax>
    {
        private readonly SyntaxNode mOwnerNode;

        public SyntaxList(SyntaxNode ownerNode)
        {
            mOwnerNode = ownerNode;
        }

        public void AddNewLine()
        {
            Add(new SyntaxTrivia(Environment.NewLine));
        }

        public void AddTab()
        {
            Add(new SyntaxTrivia("\t"));
        }

        public void AddSpace()
        {
            Add(new SyntaxTrivia(" "));
        }

        public void InsertAfter(Syntax existingPart, params Syntax[] newSyntax)
        {
            int existingIndex = IndexOf(existingPart);
            if (existingIndex < 0)
            {
                throw new ArgumentException("Existing part not found in the list.");
            }

            foreach (Syntax syntax in newSyntax)
            {
                existingIndex++;

                InsertItem(existingIndex, syntax);
            }
        }

        /// <summary>
        /// Each item is placed at the current index of existingPart, which keeps moving right, so
        /// the new parts end up before it in their given order. Example: [a, x] with
        /// InsertBefore(x, p, q) gives [a, p, q, x].
        /// </summary>
        public void InsertBefore(Syntax existingPart, params Syntax[] newSyntax)
        {
            int existingIndex = IndexOf(existingPart);
            if (existingIndex < 0)
            {
                throw new ArgumentException("Existing part not found in the list.");
            }

            foreach (Syntax syntax in newSyntax)
            {
                InsertItem(IndexOf(existingPart), syntax);
            }
        }

        
        /// <summary>
        /// Null items throw ArgumentNullException. Separators are considered only when something
        /// precedes the slot, and each inserted separator moves the index on so the item still
        /// lands after it. Every item and separator gets the owner node as its Parent.
        /// </summary>
        protected override void InsertItem(int index, Syntax item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (index > 0)
            {
                if (item.RequiresSpace && this[index - 1].RequiresSpace)
                {
                    var space = TriviaFactory.Space;
                    space.Parent = mOwnerNode;
                    base.InsertItem(index, space);
                    index++;
                }

                // Example: inserting p2 at index 2 of [(, p1, )] gives [(, p1, ',', ' ', p2, )].
                if (item is ParameterDeclarationSyntax && this[index - 1] is ParameterDeclarationSyntax)
                {
                    var comma = new CommaToken();
                    comma.Parent = mOwnerNode;
                    base.InsertItem(index, comma);
                    index++;
                    var space = TriviaFactory.Space;
                    space.Parent = mOwnerNode;
                    base.InsertItem(index, space);
                    index++;
                }

            }
            
            item.Parent = mOwnerNode;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// Syntax element with ordered children. Its text is the children's texts joined with nothing
    /// added at render time.
    /// </summary>
    public abstract class SyntaxNode : Syntax
    {
        private readonly SyntaxList mChildList;

        public SyntaxNode()
        {
            mChildList = new SyntaxList(this);
        }

        public SyntaxList SyntaxParts
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mChildList; }
        }

        public virtual TokenType ContinuationTokenType => TokenType.NewLine;

        /// <summary>
        /// Async is recognised only when the first non-trivia child is a KeywordSyntax whose
        /// Keyword is Async.
        /// </summary>
        public KeywordSyntax AsyncKeyword => SyntaxParts.FirstOrDefault(s => !(s is SyntaxTrivia)) is KeywordSyntax keyword && keyword.Keyword == Keyword.Async ? keyword : null;

        public bool IsAsync => AsyncKeyword != null;

        public override string ToString()
        {
            return string.Join(string.Empty, SyntaxParts.Select(s => s.ToString()));
        }

        public void AddEndOfStatement()
        {
            SyntaxParts.Add(new SemiColonToken());
        }

        public void AddBefore(Syntax existingSyntax, Syntax newSyntax)
        {
            int index = SyntaxParts.IndexOf(existingSyntax);
            if (index == -1)
            {
                throw new ApplicationException("Existing syntax not found.");
            }

            SyntaxParts.Insert(index, newSyntax);
        }
        /// <summary>
        /// Throws ApplicationException when existingSyntax is not a child. When it is the last
        /// child, the new part is appended.
        /// </summary>
        public void AddAfter(Syntax existingSyntax, Syntax newSyntax)
        {
            int index = SyntaxParts.IndexOf(existingSyntax);
            if (index == -1)
            {
                throw new ApplicationException("Existing syntax not found.");
            }

            int insertIndex = index + 1;
            if (insertIndex == SyntaxParts.Count)
            {
                SyntaxParts.Add(newSyntax);
                return;
            }
            
            SyntaxParts.Insert(insertIndex, newSyntax);
        }

        /// <summary>
        /// Returns early if the node is already async. Inserting at index 0 sets the keyword's
        /// Parent, which ReplaceTrailingTrivia needs, so the insertion must come first. The
        /// trailing call then collapses any trivia after the keyword into one space.
        /// </summary>
        public void MakeAsync()
        {
            if (IsAsync)
                return;
            
            var asyncKeyword = new KeywordSyntax(Keyword.Async);
            SyntaxParts.Insert(0, asyncKeyword);
            asyncKeyword.ReplaceTrailingTrivia(TriviaFactory.Space);
        }
    }

    /// <summary>
    /// Layout text that renders verbatim. Unlike tokens, its text can be changed in place. Null
    /// text is rejected.
    /// </summary>
    public class SyntaxTrivia : Syntax
    {
        private string mTrivia;

        public SyntaxTrivia(string trivia)
        {
            if (trivia == null)
            {
                throw new ArgumentNullException(nameof(trivia));
            }

            mTrivia = trivia;
        }

        public string Value => mTrivia;

        /// <summary>
        /// Prepends to the current text, while AddRightTrivia appends. Example: a space trivia
        /// after AddLeftTrivia with a tab renders as a tab followed by a space.
        /// </summary>
        public void AddLeftTrivia(string trivia)
        {
            mTrivia = trivia + mTrivia;
        }

        public void AddRightTrivia(string trivia)
        {
            mTrivia = mTrivia + trivia;
        }

        public void ReplaceTrivia(string trivia)
        {
            mTrivia = trivia;
        }

        public override string ToString()
        {
            return mTrivia;
        }
    }
}
