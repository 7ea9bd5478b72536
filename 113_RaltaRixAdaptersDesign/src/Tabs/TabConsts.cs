namespace RaltaRix.Adapters.Design.Tabs
{
    /// <summary>
    /// These are static readonly rather than const, so other assemblies read a changed value at run
    /// time without being recompiled. Values are upper case and may contain spaces, as in "VIRTUAL
    /// CONTROLS".
    /// </summary>
    public static class TabConsts
    {
        /// <summary>
        /// Tab that has all of the client components that represents your application
        /// </summary>
        public static readonly string APPLICATION_TAB = "APPLICATION";

        /// <summary>
        /// Use for the Interface
        ///     The Interface represents an object created from a group of properties, methods and events
        /// </summary>
        public static readonly string INTERFACE_TAB = "INTERFACE";

        /// <summary>
        /// Screenshot tab content
        /// </summary>
        public static readonly string SCREENSHOT_TAB = "SCREENSHOT";
        public static readonly string TARGETS_TAB = "TARGETS";

        /// <summary>
        /// Virtual Controls is For entering a finite group of coordinate points that create a bounding rectangle.
        ///     This enables you to act upon or extract data from that rectangular region on the screen.
        /// </summary>
        public static readonly string VIRTUAL_CONTROLS_TAB = "VIRTUAL CONTROLS";

        /// <summary>
        /// Web Controls - Displays web elements on the test lab
        /// </summary>
        public static readonly string WEB_CONTROLS_TAB = "WEB CONTROLS";

        /// <summary>
        /// Display all the controls organized according to using the legacy Internet Explorer OBJECT tag
        /// </summary>
        public static readonly string LEGACY_WEB_CONTROLS_TAB = "LEGACY WEB CONTROLS";

        /// <summary>
        /// Windows tab has the properties, methods, events that make up a "Control" or target according to the RaltaRix Framework
        /// </summary>
        public static readonly string WINDOWS_TAB = "WINDOWS";

        /// <summary>
        /// Controls the Xray adapter designer displayed in the Xray adapter designer tool
        /// </summary>
        /// <remarks>Recognized that this is being created based on the AdapterDesigner.xamls. Visibilities are handled by code</remarks>
        public static readonly string XRAY_ADAPTER_DESIGNER_TAB = "XRAY";

        public static readonly string INSIGHTS_TAB = "INSIGHTS";
    }
}
