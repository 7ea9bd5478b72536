/*
 * Fixed navigation button for the home page. Its short name reuses the full name, and its image is
 * a pack URI inside the Torrovio.Product assembly.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
    public class HomeButtonInfo : BaseButtonInfo
    {
        #region Properties
        public override string Name => "Home";

        public override string ShortName => this.Name;

        public override string ImageSource => "pack://application:,,,/Torrovio.Product;Component/229_Torrovio/src/Robot/Diagnostics/Images/Home_64x.png";
        #endregion        
    }
}
