// The messaging host's Program (programs/MessagingHost) creates its BrowserExtensionProductAssemblyResolver and
// RaltaRix.Updater.ProductSearchPathService, internal classes of this library: the host sees the library's
// internals, as it saw its own.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torrovio.Web.MessagingHost")]
