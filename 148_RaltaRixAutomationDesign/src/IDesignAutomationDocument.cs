/*
 * The design-time automation document. It lists blocks, links and comment blocks, removes them
 * singly or all at once, and reports whether any blocks or placeholders exist.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Design;
using RaltaRix.Serialization;
using System.Collections.Generic;

namespace RaltaRix.Automation.Design
{
    public interface IDesignAutomationDocument : IAutomationDocument, ICustomSerialization
    {
        /// <summary>
        /// Receives the block together with both its old and its new instance id.
        /// </summary>
        void UpdateBlockInstanceId(IConnectionBlock block, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId);
        IEnumerable<IConnectionBlock> GetBlocks();
        IEnumerable<IAutomationLink> GetLinks();
        IEnumerable<ICommentBlock> GetCommentBlocks();
        void RemoveAllBlocks();
        void RemoveBlock(IConnectionBlock block);
        void RemoveCommentBlock(ICommentBlock commentBlock);
        bool ContainsBlocks();
        bool ContainsPlaceholders();
    }
}
