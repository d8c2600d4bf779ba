/*
 * Gives typed, static access to the strings and bitmaps stored in the embedded resource set
 * "Valdaro.Configuration.Resources.ValdaroPro" of this assembly. One ResourceManager is built on
 * first use and kept in a static field. Every property looks up its own fixed key through that
 * manager, passing the culture held in resourceCulture. Setting Culture before reading a property
 * therefore changes which localized entry is returned for all later reads. Colors come back as
 * text and images as Bitmap objects, and nothing here converts or caches the values themselves.
 */
namespace Valdaro.Configuration {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources_ValdaroPro {
        
        /// <summary>
        /// Built on the first read of ResourceManager and reused by every property afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null until Culture is set, and ResourceManager treats a null culture as the
        /// current UI culture of the calling thread.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_ValdaroPro() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name has to match the embedded resource name exactly; if it does
                    // not, construction still succeeds and the first GetString or GetObject call
                    // throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valdaro.Configuration.Resources.ValdaroPro", typeof(Resources_ValdaroPro).Assembly);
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
            // The field is static, so a new culture applies to every later lookup through this
            // class in the whole process, but not to the other resource classes, which keep their
            // own fields.
            set {
                resourceCulture = value;
            }
        }
        
        public static string About_ApplicationName {
            get {
                // GetString returns null when the key exists neither in the requested culture nor
                // in any of its fallbacks.
                return ResourceManager.GetString("About_ApplicationName", resourceCulture);
            }
        }
        
        public static string About_WindowTitle {
            get {
                return ResourceManager.GetString("About_WindowTitle", resourceCulture);
            }
        }
        
        public static string Application_Busy {
            get {
                return ResourceManager.GetString("Application_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned as raw text; any conversion into a color is left to the caller, so the stored
        /// format must match what that caller parses.
        /// </summary>
        public static string Color_ApplicationBackground {
            get {
                return ResourceManager.GetString("Color_ApplicationBackground", resourceCulture);
            }
        }
        
        public static string Color_ApplicationText {
            get {
                return ResourceManager.GetString("Color_ApplicationText", resourceCulture);
            }
        }
        
        public static string Color_ColumnHeading_Border {
            get {
                return ResourceManager.GetString("Color_ColumnHeading_Border", resourceCulture);
            }
        }
        
        public static string Color_ColumnHeading_Stop0 {
            get {
                return ResourceManager.GetString("Color_ColumnHeading_Stop0", resourceCulture);
            }
        }
        
        public static string Color_ColumnHeading_Stop1 {
            get {
                return ResourceManager.GetString("Color_ColumnHeading_Stop1", resourceCulture);
            }
        }
        
        public static string Color_ColumnHeading_Stop2 {
            get {
                return ResourceManager.GetString("Color_ColumnHeading_Stop2", resourceCulture);
            }
        }
        
        public static string Color_Dialog_Background {
            get {
                return ResourceManager.GetString("Color_Dialog_Background", resourceCulture);
            }
        }
        
        public static string Color_WindowLogo_Background {
            get {
                return ResourceManager.GetString("Color_WindowLogo_Background", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap Image_WindowLogo {
            get {
                // GetObject returns null for a missing key and the cast lets null through, while
                // an entry of any other type makes the cast throw InvalidCastException.
                object obj = ResourceManager.GetObject("Image_WindowLogo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string TopMenu_Help_About {
            get {
                return ResourceManager.GetString("TopMenu_Help_About", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap WatermarkImage_Left {
            get {
                object obj = ResourceManager.GetObject("WatermarkImage_Left", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap WatermarkImage_Right {
            get {
                object obj = ResourceManager.GetObject("WatermarkImage_Right", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Window_Title {
            get {
                return ResourceManager.GetString("Window_Title", resourceCulture);
            }
        }
    }
}
