namespace Valdaro.Configuration {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class FileTypes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FileTypes() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valdaro.Configuration.FileTypes", typeof(FileTypes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Adobe_Acrobat_files {
            get {
                return ResourceManager.GetString("Adobe_Acrobat_files", resourceCulture);
            }
        }
        
        public static string Audio_files {
            get {
                return ResourceManager.GetString("Audio_files", resourceCulture);
            }
        }
        
        public static string Flash_animation_files {
            get {
                return ResourceManager.GetString("Flash_animation_files", resourceCulture);
            }
        }
        
        public static string Images {
            get {
                return ResourceManager.GetString("Images", resourceCulture);
            }
        }
        
        public static string Microsoft_Excel_files {
            get {
                return ResourceManager.GetString("Microsoft_Excel_files", resourceCulture);
            }
        }
        
        public static string Microsoft_Powerpoint_files {
            get {
                return ResourceManager.GetString("Microsoft_Powerpoint_files", resourceCulture);
            }
        }
        
        public static string Microsoft_Word_files {
            get {
                return ResourceManager.GetString("Microsoft_Word_files", resourceCulture);
            }
        }
        
        public static string Videos {
            get {
                return ResourceManager.GetString("Videos", resourceCulture);
            }
        }
    }
}
