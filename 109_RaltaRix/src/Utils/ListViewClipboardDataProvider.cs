/*
 * Turns the selected rows of a ListView into clipboard text, either delimited or XML, depending on
 * the format held in the inherited mClipboardFormat field. The result is returned as a
 * StringBuilder, which stays empty when there is no list view or the format is not one handled
 * here.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using RaltaRix.Debug;

namespace RaltaRix.Utils {
	public class ListViewClipboardDataProvider : ClipboardDataProvider {
		private ListView mListView;
		
		public ListViewClipboardDataProvider(ListView listView) {
			mListView = listView;
		}
		public override ClipboardFormat SupportedFormats {
			get { return ClipboardFormat.ASCIITabDelimited | ClipboardFormat.ASCIICommaDelimited | ClipboardFormat.XML;}
		}

		public override object GetData() {
			StringBuilder sb = new StringBuilder();
			if (mListView != null) {
				switch (this.mClipboardFormat) {
					//Matches TabDelimited and delimited
					case ClipboardFormat.ASCIITabDelimited: 
					case ClipboardFormat.ASCIICommaDelimited:
						{
							// Separators go only between values: cells are joined by the inherited
							// delimiter and rows by a newline, with nothing trailing, so two rows
							// with cells a,b and c,d give "a", delimiter, "b", newline, "c",
							// delimiter, "d".
							var rowCount = mListView.SelectedItems.Count;
							int rowIndex = 0;
							foreach (ListViewItem item in mListView.SelectedItems) {
								var colCount = item.SubItems.Count;
								int colIndex = 0;
								foreach (ListViewItem.ListViewSubItem sub in item.SubItems) {
									sb.Append(sub.Text);
									colIndex++;
									if (colIndex < colCount) {
										sb.Append(mClipboardFormatDelimiter);
									}
								}
								rowIndex++;
								if (rowIndex < rowCount) {
									sb.Append(Environment.NewLine);
								}
							}
						}
						break;
					case ClipboardFormat.XML: {
							var xmlDoc = new XmlDocument();
							var root = xmlDoc.CreateElement("RaltaRixClipboard");
							xmlDoc.AppendChild(root);
							foreach (ListViewItem item in mListView.SelectedItems) {
								var row = xmlDoc.CreateElement("row");
								int colIndex = 0;
								foreach (ListViewItem.ListViewSubItem sub in item.SubItems) {

									string name;
									// Each cell becomes an element named after its column's Name;
									// cells beyond the column count or under an unnamed column are
									// all called "col", so several elements in one row can share
									// that name.
									if (colIndex < mListView.Columns.Count && !string.IsNullOrEmpty(mListView.Columns[colIndex].Name)) {
										name = mListView.Columns[colIndex].Name;
									} else {
										name = "col";
									}
									var elem = xmlDoc.CreateElement(name);
									elem.InnerText = sub.Text;
									row.AppendChild(elem);
									colIndex++;
								}
								root.AppendChild(row);
							}
							sb.Append(xmlDoc.InnerXml);
						}
						break;
				}
			}
			
			return sb;
		}
	}
}
