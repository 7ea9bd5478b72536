/*
 * Mutable holder for one Xray data item: its XrayDataType, file path, adapter checksums, payload
 * text and an enabled flag, all stored by the constructor as given.
 */
using Torrovio.Xray;

namespace Torrovio.Web.MessagingHost.Xray
{
	public class XrayFileContents
	{
		public XrayDataType XrayDataType;
		public string       FilePath;
		public string       AdapterChecksums;
		public string       Payload;
		public bool         Enabled;

		public XrayFileContents(XrayDataType xrayDataType, string filePath, string adapterChecksums, string payload, bool enabled)
		{
			XrayDataType     = xrayDataType;
			FilePath         = filePath;
			AdapterChecksums = adapterChecksums;
			Payload          = payload;
			Enabled          = enabled;
		}
	}
}
