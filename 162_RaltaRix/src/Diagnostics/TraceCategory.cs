namespace RaltaRix.Diagnostics
{
	/// <summary>
	/// The categories that <see cref="Diagnostic"/> messages are traced under; the text heads each message.
	/// </summary>
	public static class TraceCategory
	{
		public const string ADAPTERS = "Adapters";
		public const string ADAPTER_REPARENTING = "Adapter Reparenting";
		public const string APPLICATION_FRAMEWORK = "Application Framework";
		public const string ASSISTED_SIGN_ON = "Assisted Sign On";
		public const string AUTOMATION = "Automation";
		public const string AUTOMATION_BROKER = "Automation Broker";
		public const string BUILD = "Build";
		public const string CITRIX_CONNECTOR = "Citrix Connector";
		public const string CLONED_INSTANCE_BROKER = "Cloned Instance Broker";
		public const string CONFIGURATION = "Configuration";
		public const string CONNECTABLE_INDEX_SERVICE = "Connectable Index Service";
		public const string DEBUGGER = "Debugger";
		public const string DESIGNER = "Designer";
		public const string EVENTLOG = "Event Log";
		public const string EVENTS = "Events";
		public const string EVENT_PROCESSING = "Event Processing";
		public const string EXECUTION_TRACKER = "Execution Tracker";
		public const string EXPRESS_TRANSLATORS = "Express Translators";
		public const string EXTENSIONS = "Extensions";
		public const string FILE_MANAGEMENT_SERVICE = "File Management Service";
		public const string FILE_VERSION_INFO = "File Version Info";
		public const string INTERACTION_HOST = "Interaction Host";
		public const string JAVA = "Java";
		public const string KEYS = "Keys";
		public const string MANIFEST = "Manifest";
		public const string MATCHING = "Matching";
		public const string OBJECT_EXPLORER = "Object Explorer";
		public const string OCR = "OCR";
		public const string OFFICE = "Office";
		public const string OSS = "OSS";
		public const string PDF = "PDF";
		public const string RECORDING = "Recording";
		public const string REFLECTION = "Reflection";
		public const string ROBOTICS = "Robotics";
		public const string RUNTIME = "Runtime";
		public const string SEED_WEB = "Seed Web";
		public const string SERIALIZATION = "Serialization";
		public const string SERVICE = "Service";
		public const string STUDIO = "Studio";
		public const string TEXT = "Text";
		public const string TEXT_SCREENS = "Text Screens";
		public const string THREADING = "Threading";
		public const string TORROVIO_EXTENSION = "Torrovio Extension";
		public const string TYPE_REFERENCE_SERVICE = "Type Reference Service";
		public const string TYPE_RESOLUTION_SERVICE = "Type Resolution Service";
		public const string UNIT_TESTING = "Unit Testing";
		public const string USER_DATA = "User Data";
		public const string WEB = "Web";
		public const string WINDOWS = "Windows";
		public const string WINDOWS_MESSAGE = "Windows Message";
		public const string XRAY = "Xray";
	}
}
