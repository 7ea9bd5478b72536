/*
 * Contract that builds an IAssetFileInitializer for a given item file path.
 */
using Torrovio.Core.UI;
using Torrovio.Deployment.Design.Contributors;
using Torrovio.Deployment.Design.AssetFileInitializers;

namespace Torrovio.Deployment.Design.Services;

public interface IAssetFileInitializerFactory
{
    IAssetFileInitializer CreateAssetFileInitializer(string itemFile);
}
