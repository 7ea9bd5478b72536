/*
 * Navigation bar button for an opened utility. Its name, short name and image come from the
 * IUtilityInfo it wraps. NavigationViewModel compares UtilityInfo by reference to find an existing
 * button.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
   using Torrovio.Diagnostics.Common.Services.Utilities;

   public class UtilityButtonInfo : BaseButtonInfo
   {
        #region Constructor
           public UtilityButtonInfo(IUtilityInfo utilityInfo)
           {
               this.UtilityInfo = utilityInfo;
           }

           #endregion

           #region Properties
           public IUtilityInfo UtilityInfo
           {
               get;
           }


           public override string Name => UtilityInfo.Name;

           public override string ShortName => UtilityInfo.ShortName;

           public override string ImageSource => UtilityInfo.ImageSource;
           #endregion
        }
}
