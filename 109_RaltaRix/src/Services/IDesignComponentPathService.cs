/*
 * Maps a design component to its relative or full file name and to its solution item, found by
 * component or by ComponentIdentity. Ide is an alias for RaltaRix.Design.
 */
using RaltaRix.Solution;
using Ide = RaltaRix.Design;

namespace RaltaRix.Services
{
    public interface IDesignComponentPathService
    {
        string GetRelativeFileName(Ide.IDesignComponent designComp);
        string GetFullFileName(Ide.IDesignComponent designComp);
        IDesignComponentSolutionItem GetDesignComponentSolutionItem(Ide.IDesignComponent designComp);
        IDesignComponentSolutionItem GetDesignComponentSolutionItem(Ide.ComponentIdentity dcId);
    }
}
