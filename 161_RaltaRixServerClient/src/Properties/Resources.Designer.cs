namespace RaltaRix.Server.Client.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RaltaRix.Server.Client.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Dialog_Caption_CommunicationError {
            get {
                return ResourceManager.GetString("Dialog_Caption_CommunicationError", resourceCulture);
            }
        }
        
        internal static string Dialog_Caption_PackageSelection {
            get {
                return ResourceManager.GetString("Dialog_Caption_PackageSelection", resourceCulture);
            }
        }
        
        internal static string Dialog_Caption_PackageSelection_Offline {
            get {
                return ResourceManager.GetString("Dialog_Caption_PackageSelection_Offline", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_AuthenticationError {
            get {
                return ResourceManager.GetString("Dialog_Message_AuthenticationError", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_CancelledCredentialDialog {
            get {
                return ResourceManager.GetString("Dialog_Message_CancelledCredentialDialog", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_Connecting {
            get {
                return ResourceManager.GetString("Dialog_Message_Connecting", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_ConnectionError {
            get {
                return ResourceManager.GetString("Dialog_Message_ConnectionError", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_ErrorUploadingPackageConfig {
            get {
                return ResourceManager.GetString("Dialog_Message_ErrorUploadingPackageConfig", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_ServerResponseError {
            get {
                return ResourceManager.GetString("Dialog_Message_ServerResponseError", resourceCulture);
            }
        }
        
        internal static string Dialog_Message_UnknownConnectionState {
            get {
                return ResourceManager.GetString("Dialog_Message_UnknownConnectionState", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Icon Torrovio_Icon {
            get {
                object obj = ResourceManager.GetObject("Torrovio_Icon", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }
}
