/*
 * Concrete download-wait host whose fileList output is a generic List of DownloadItem.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.WebBase.ConnectableHosts;

public class LegacyWaitForDownloadsHost : WaitForDownloadsHostBase<List<DownloadItem>>
{
}
