namespace Torrovio.Design
{
    public static class StudioLoggerConsts
    {
        public static readonly string AI = "AI";
        public static readonly string AI_RASL = "AI RASL";
        public static readonly string ANALYSIS = "Analysis";
        public static readonly string AUTOMATION_DESIGN = "Automation Design";
        public static readonly string AUTOMATION_OVERVIEW = "Automation Overview";
        public static readonly string AUTOPILOT = "Autopilot";
        public static readonly string BREAKPOINTS = "Breakpoints";
        public static readonly string COMPONENT_USAGES = "Component Usages";
        public static readonly string DEBUGGING = "Debugging";
        public static readonly string DEPENDENCY = "Dependency";
        public static readonly string DEPLOYMENT = "Deployment";
        public static readonly string DESIGN = "Design";
        public static readonly string DESIGNER = "Designer";
        public static readonly string ENVIRONMENT = "Environment";
        public static readonly string EXPRESS_TRANSLATORS = "Express Translators";
        public static readonly string GLOBAL_CONTAINER = "Global Container";
        public static readonly string MESSAGE_MANIFEST = "Message Manifest";
        public static readonly string OBJECT_EXPLORER = "Object Explorer";
        public static readonly string OPTIONS = "Options";
        public static readonly string PLAYBACK = "Playback";
        public static readonly string PROJECT = "Project";
        public static readonly string RECORDING = "Recording";
        public static readonly string RUNTIME = "Runtime";
        public static readonly string SCOPED_MEMBERS = "ScopedMembers";
        public static readonly string SCRIPT = "Script";
        public static readonly string SETTINGS = "Settings";
        public static readonly string STUDIO = "Studio";
        public static readonly string TOOLBOX = "Toolbox";
        public static readonly string UNIT_TESTS = "UnitTests";
        public static readonly string UPGRADE = "Upgrade";
        public static readonly string XRAY = "Xray";
    }
}
