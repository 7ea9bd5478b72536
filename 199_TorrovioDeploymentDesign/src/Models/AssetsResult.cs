/*
 * Immutable pair of an added and a removed asset path, set only through the constructor.
 */
namespace Torrovio.Deployment.Design.Models;

public class AssetsResult
{
	public string AddedAssetPath { get; }

	public string RemovedAssetPath { get; }

	public AssetsResult(string addedAssetPath, string removedAssetPath)
	{
		AddedAssetPath = addedAssetPath;
		RemovedAssetPath = removedAssetPath;
	}
}
