/*
 * Holds the fixed strings that deployment code shares: package and asset file extensions, the
 * output and asset-import directory names, two binary type tags, and status messages for each
 * deployment stage.
 */
namespace Torrovio.Deployment;

public static class DeploymentConsts {
    /// <summary>
    /// Both extensions include the leading dot, so they can be appended straight to a base file
    /// name.
    /// </summary>
    public static readonly string PACKAGE_EXTENSION = ".torrovio";
    public static readonly string ASSET_EXTENSION = ".torrovioAsset";

    public static readonly string OUTPUT_DIRECTORY = "bin";
    public static readonly string ASSET_IMPORT_DIRECTORY = "Assets";

    public static readonly string BINARY_TYPE_PEGAASSET = "PEGAASSET";
    public static readonly string BINARY_TYPE_TORROVIO = "TORROVIO";

    /// <summary>
    /// Each stage has three messages: pending, succeeded and failed. The pending texts have no
    /// closing punctuation, while the others end with a period or an exclamation mark.
    /// </summary>
    public static readonly string PROJECT_ANALYSIS_PENDING = "Project analysis";
    public static readonly string PROJECT_ANALYSIS_SUCCEEDED = "Project analysis succeeded.";
    public static readonly string PROJECT_ANALYSIS_FAILED = "Project analysis failed!";

    public static readonly string LOCAL_DEPLOYMENT_PENDING = "Local deployment";
    public static readonly string LOCAL_DEPLOYMENT_SUCCEEDED = "Local deployment succeeded.";
    public static readonly string LOCAL_DEPLOYMENT_FAILED = "Local deployment failed!";

    public static readonly string PUBLISH_ROBOT_MANAGER_PENDING = "Deploying to Torrovio Robot Manager";
    public static readonly string PUBLISH_ROBOT_MANAGER_SUCCEEDED = "Deployment to Torrovio Robot Manager succeeded.";
    public static readonly string PUBLISH_ROBOT_MANAGER_FAILED = "Deployment to Robot Manager failed!";

    public static readonly string WRITE_ROBOT_MANAGER_ENTRY_PENDING = "Write Robot Manager entry";
    public static readonly string WRITE_ROBOT_MANAGER_ENTRY_SUCCEEDED = "Write Robot Manager entry succeeded.";
    public static readonly string WRITE_ROBOT_MANAGER_ENTRY_FAILED = "Write Robot Manager entry failed!";
}
