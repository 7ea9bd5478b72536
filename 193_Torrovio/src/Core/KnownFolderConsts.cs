namespace Torrovio.Core
{
    /// <summary>
    /// KnownFolderConsts class
    /// </summary>
    public static class KnownFolderConsts
    {
        /// <summary>
        /// Const string value for Public Assemblies folder. 
        /// </summary>
        public static readonly string PUBLIC_ASSEMBLIES = "PublicAssemblies";

         /// <summary>
        /// Const string value for Projects folder. 
        /// </summary>
        public static readonly string PROJECT_DOWNLOAD = "Projects";

        /// <summary>
        /// Const string value for UI Connectors folder. 
        /// </summary>
        public static readonly string UI_CONNECTORS = "UI Connectors";

        /// <summary>
        /// Const string value for PNF variable Name 
        /// </summary>
        public static readonly string PNF_VAR_NAME = "TORROVIO_PNF_PATH";

        /// <summary>
        /// Const string value for temp folder.
        /// </summary>
        public static readonly string TEMP = "Temp";

        /// <summary>
        /// Const string value for logs folder.
        /// </summary>
        public static readonly string LOGS = "Logs";

        /// <summary>
        /// Const string value for Recordings folder.
        /// </summary>
        public static readonly string TASK_MODELS_RECORDINGS = "Recordings";
    }
}
