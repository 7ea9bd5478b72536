/*
 * Base for option sets that records which file type they apply to.
 */
namespace RaltaRix.Office.Excel {
	public abstract class LoadSaveOptions {
		public LoadSaveOptions(FileType type) {
			FileType = type;
		}
		protected FileType FileType { get; }
	}
}
