// The editor's App (programs/DictionaryEditor) creates RaltaRix.Updater.ProductSearchPathService, an
// internal class of this library: the editor sees the library's internals, as it saw its own.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torrovio.Xray.DictionaryEditor")]
