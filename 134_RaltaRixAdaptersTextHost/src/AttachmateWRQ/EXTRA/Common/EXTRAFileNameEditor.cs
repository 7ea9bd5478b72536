/*
 * Design-time file picker that limits the open-file dialog to session files with the .edp
 * extension; the property editor framework calls InitializeDialog before it shows the dialog.
 */
namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.Common
{
   #region Using Directives

   using System.Windows.Forms.Design;

   #endregion

   public class EXTRAFileNameEditor : FileNameEditor
   {
      #region Construction

      /// <summary>
      /// Initializes a new instance of the <see cref="EXTRAFileNameEditor" /> class.
      /// </summary>
      public EXTRAFileNameEditor() { }

      #endregion Construction

      #region FileNameEditor overrides

      protected override void InitializeDialog(
         System.Windows.Forms.OpenFileDialog openFileDialog)
      {
         // Replaces the dialog's filter so the picker lists only .edp files.
         openFileDialog.Filter = "EXTRA Session Files (*.edp)|*.edp";
      }

      #endregion
   }
}
