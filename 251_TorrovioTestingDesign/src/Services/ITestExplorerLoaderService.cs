/*
 * Supplies the test explorer model and finds an item's parent by path.
 */
using Torrovio.Testing.Design.Models;

namespace Torrovio.Testing.Design.Services
{
	public interface ITestExplorerLoaderService
	{
        TestExplorerModel GetModel();
        TestExplorerItemModel GetParent(string path);
	}
}
