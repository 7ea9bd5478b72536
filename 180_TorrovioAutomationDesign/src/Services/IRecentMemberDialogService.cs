/*
 * Stores a dialog height: Initialize and SaveHeight take a height in, and GetHeight reads one
 * back.
 */
namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Defines an interface to expose CRUD operations for recent member refresh dialog.
    /// </summary>
    public interface IRecentMemberDialogService
    {
        void Initialize(double height);
        double GetHeight();
        void SaveHeight(double height);
    }
}
