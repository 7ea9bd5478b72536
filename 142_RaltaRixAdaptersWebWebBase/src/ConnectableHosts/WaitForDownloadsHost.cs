/*
 * Concrete download-wait host whose fileList output is an untyped ArrayList.
 */
using System.Collections;

namespace RaltaRix.Adapters.Web.WebBase.ConnectableHosts;

public class WaitForDownloadsHost : WaitForDownloadsHostBase<ArrayList>
{
}
