using System.Reflection;
using RaltaRix.Localization;

[assembly: AssemblyDefaultAlias("RaltaRix.Adapters.CBDataGrid")]
[assembly: AssemblyLocalizedDescription(false)]
[assembly: AssemblyFileVersion("" + "25" + ".1" + "." + "5" + "*")]
namespace RaltaRix.Adapters.DataGrid
{
}
