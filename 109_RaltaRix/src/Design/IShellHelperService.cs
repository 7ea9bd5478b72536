/*
 * Shell helper contract for resolving projects and adding references to them. It also opens and
 * creates project items, sets item metadata and marshals calls onto the UI thread.
 */
using System;
using VeracodeAttributes;
using RaltaRix.Solution;

namespace RaltaRix.Design
{
    #region IShellHelperService

    public interface IShellHelperService
    {
        IProject GetProject(IServiceProvider serviceProvider, IDesignComponent designComp);
        IProject GetProject(IReferenceSolutionItem solutionItem);
        IProject GetProject(IServiceProvider serviceProvider, Guid projectGuid);
        
        bool AddReference(IProject project, string assemblyName);
        bool OpenSolutionItem(IPathedSolutionItem item);
        /// <summary>
        /// The text view and text buffer are passed as plain objects. The generic constraint only
        /// fixes the kind of solution item that is returned.
        /// </summary>
        T GetSolutionItemFromTextView<T>(object textView) where T : ISolutionItem;
        T GetSolutionItemFromTextBuffer<T>(object textBuffer) where T : ISolutionItem;
        /// <summary>
        /// Optional parameter defaults are compiled into each caller. Changing useExactName or
        /// openItem here only affects callers once they are rebuilt.
        /// </summary>
        T CreateProjectItem<T>(CreateItemType itemType, IProject project, string baseFileName,
                               bool useExactName = false, bool openItem = true) where T : ISolutionItem;
        T CreateProjectItem<T>(CreateCodeItemType codeItemType, IProject project, string baseFileName, string code,
                               Type typeReference = null) where T : ICodeFileSolutionItem;
        void SetItemMetadata(ISolutionItem item, string name, string value);
        /// <summary>
        /// The generic overload hands back the callback's result from the UI thread. The Action
        /// overload below is for calls that return nothing.
        /// </summary>
        T InvokeOnUIThread<T>(Func<T> callback);
        void InvokeOnUIThread(Action callback);
    }

    #endregion
}
