using Torrovio.Design;

namespace Torrovio.Applications.Design.Services
{
    public interface IAdapterDesignerTabManager
    { 
        /// <summary>
        /// Flag represents if given tab is active
        /// </summary>
        /// <param name="tabName"></param>
        /// <returns></returns>
        bool IsTabActive(string tabName);

        event EventHandler<ActiveTabChangedArgs> ActiveTabChanged;

        /// <summary>
        /// Sets the header of the tab whose model has the given type, for example
        /// typeof(TargetsTab).
        /// </summary>
        void SetTabHeader(Type tabType, string tabTitle);
    }
}
