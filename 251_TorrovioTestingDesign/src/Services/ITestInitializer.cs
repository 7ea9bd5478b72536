/*
 * Hook that receives a test explorer item model when it is first instantiated.
 */
using Torrovio.Testing.Design.Models;

namespace Torrovio.Testing.Design.Services
{
	public interface ITestInitializer
	{
        /// <summary>
        /// Called when first the model is instantiated
        /// </summary>
        void Initialize(TestExplorerItemModel itemModel);
	}
}
