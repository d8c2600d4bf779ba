using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Type = System.Type;
using Valdaro.Interfaces;
using System.Collections.Generic;

namespace Valdaro.Configuration
{
    /// <summary>
    /// Exposes resource entries to WPF binding as properties through a custom type descriptor. The
    /// property list is fixed once for the type; the values come from the per-instance dictionary.
    /// </summary>
    public class ResourceManager : CustomTypeDescriptor, IResourceManager
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private static PropertyDescriptorCollection _propDesc;
        static object lockObject = new object();

        static ResourceManager()
        {
            // define all properties
            List<MyPropertyDescriptor> descriptors = new List<MyPropertyDescriptor>();

            // The property list is taken from Resources_Default only, so an entry found only in
            // another resource set is loaded into the dictionary but never exposed as a bindable
            // property.
            foreach (PropertyInfo p in typeof(Resources_Default).GetProperties())
            {
                switch(p.Name) 
                {
                    // These generated members are infrastructure rather than resources and are
                    // skipped here and during loading.
                    case "ResourceManager":
                    case "Culture":
                        break;
                    default:
                        Type propertyType;
                        // Bitmap and Icon resources are turned into ImageSource when loaded, so
                        // their descriptors advertise ImageSource to match.
                        if (p.PropertyType.IsAssignableFrom(typeof(Bitmap)) ||
                            p.PropertyType.IsAssignableFrom(typeof(Icon)))
                        {
                            propertyType = typeof(System.Windows.Media.ImageSource);
                        }
                        else
                        {
                            propertyType = p.PropertyType;
                        }
                        descriptors.Add(new MyPropertyDescriptor(p.Name, propertyType, typeof(ResourceManager)));
                        break;
                }
            }

            _propDesc = new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// With no set names, only the Default set is loaded.
        /// </summary>
        public ResourceManager() : this(null)
        {
        }

        public ResourceManager(string resourceSetName)
        {
            LoadResources(resourceSetName);
        }

        private IDictionary<string, object> _dict;

        /// <summary>
        /// <para>Repopulates this instance of ResourceManager with the specified resource sets.</para>
        /// </summary>
        /// <param name="resourceSetName">
        /// A CSV string containing the names of the resource sets to load.
        /// For example "AppName_ABC,Strings_Foo".
        /// </param>
        public void LoadResources(String resourceSetName)
        {
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(resourceSetName))
            {
                // The names are not trimmed: "A, B" yields " B", which finds no Resources_ type
                // and is skipped without error.
                names = new List<string>(resourceSetName.Split(",".ToCharArray()));
            }
            LoadResources(names);
        }
        /// <summary>
        /// Loads Default first, then each named set in order; a later set overwrites earlier
        /// entries with the same key. Null names are skipped.
        /// </summary>
        public void LoadResources(IList<string> resourceSetNames)
        {
            // temporary dictionary of properties so that the _dict property stays consistent
            Dictionary<string, object> _tempDict = new Dictionary<string, object>();

            // load the default resources
            LoadResources(_tempDict, "Default");

            // override with the specified resource sets
            foreach (string resourceSetName in resourceSetNames)
            {
                if (resourceSetName != null)
                {
                    LoadResources(_tempDict, resourceSetName);
                }
            }
            // Commit _tempDict to _Dict.
            _dict = _tempDict;

            // Tell the Binding Engine that we replaced _dict.            
            SendChangedEvents();
        }

        /// <summary>
        /// Adds the specified resource set into _dict.
        /// </summary>
        private void LoadResources(IDictionary<string, object> _dict, string resourceSetName)
        {
            // Resolves the class "<namespace>.Resources_<name>" in this assembly; an unknown name
            // returns null and adds nothing.
            Type t = Type.GetType(
                string.Format(@"{0}.Resources_{1}", GetType().Namespace, resourceSetName),
                false, false);
            if (t != null)
            {
                foreach (PropertyInfo p in t.GetProperties())
                {
                    switch(p.Name) {
                        case "ResourceManager":
                        case "Culture":
                            break;
                            
                        default:
                            // The type is passed as the target, which works for the static
                            // properties of generated resource classes.
                            object value = p.GetValue(t, null);
                            if (p.PropertyType.IsAssignableFrom(typeof(Bitmap)) &&
                                typeof(Bitmap).IsInstanceOfType(value))
                            {
                                // Converts a GDI bitmap to a WPF BitmapSource so that binding gets
                                // an ImageSource.
                                // The copy is made from a GDI handle, which is then deleted.
                                IntPtr hBitmap = (value as Bitmap).GetHbitmap();
                                BitmapSource src = Imaging.CreateBitmapSourceFromHBitmap(
                                    hBitmap,
                                    IntPtr.Zero,
                                    System.Windows.Int32Rect.Empty,
                                    BitmapSizeOptions.FromEmptyOptions());
                                DeleteObject(hBitmap);
                                value = src;
                            }
                            else if (p.PropertyType.IsAssignableFrom(typeof(Icon)) &&
                                typeof(Icon).IsInstanceOfType(value))
                            {
                                // The icon is saved and rewound to position 0 so that
                                // BitmapFrame.Create can decode it from the start.
                                MemoryStream iconStream = new MemoryStream();
                                (value as Icon).Save(iconStream);
                                iconStream.Seek(0, System.IO.SeekOrigin.Begin);
                                value = BitmapFrame.Create(iconStream); // takes the first frame of the icon resource
                            }
                            
                            // Remove then Add gives "last set wins" for repeated keys.
                            if (_dict.ContainsKey(p.Name))
                            {
                                _dict.Remove(p.Name);
                            }
                            _dict.Add(p.Name, value);
                            break;
                    }                    
                }
            }
        }

        /// <summary>
        /// Raises the ValueChanged event on all this instance's properties.
        /// </summary>
        private void SendChangedEvents()
        {
            foreach (MyPropertyDescriptor pd in _propDesc)
            {
                pd.SendChangedEvents(this);
            }
        }

        /// <summary>
        /// <para>Gets the property descriptors for this object instance.</para>
        /// </summary>
        /// <returns>
        /// <para>A <see cref="T:System.ComponentModel.PropertyDescriptorCollection"/>  that represents 
        /// the property descriptors for this object instance.</para>
        /// </returns>
        public override PropertyDescriptorCollection GetProperties()
        {
            return _propDesc;
        }

        /// <summary>
        /// <para>Gets the property descriptors for this object instance filtered by the attributes.</para>
        /// </summary>
        /// <param name="attributes">
        /// <para>An array of type <c>Attribute</c> 
        /// to use as a filter.</para>
        /// </param>
        /// <returns>
        /// <para>A <see cref="T:System.ComponentModel.PropertyDescriptorCollection"/>  that represents 
        /// the filtered property descriptors for this object instance.</para>
        /// </returns>
        /// <remarks>
        /// <para>Since our own custom properties don't have any attributes, this method always return an empty collection
        /// if filter is specified.</para>
        /// </remarks>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The descriptors carry no attributes, so any filter matches nothing.
            if (attributes.Length > 0)
            {
                return new PropertyDescriptorCollection(new PropertyDescriptor[0]);
            }
            else
            {
                return GetProperties();
            }
        }

        public object Item(string key) {
            // Throws KeyNotFoundException for a key absent from every loaded set.
            return _dict[key];
        }

        /// <summary>
        /// Returns the string resource specified by the key.
        /// A key that names no string resource yields null.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetString(string key)
        {
            // A missing key throws rather than returning null; only an existing non-string entry
            // yields null.
            return _dict[key] as String;
        }

        /// <summary>
        /// Returns the image resource specified by the key, as an ImageSource object.
        /// A key that names no image resource yields null.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ImageSource GetImage(string key)
        {
            // A missing key throws rather than returning null; only an existing non-image entry
            // yields null.
            return _dict[key] as ImageSource;
        }

		static object lockObject2 = new object();
		static Dictionary<string, string> _fileTypes = null;
		
		/// <summary>
		/// The table is static and built once from the public static string properties of
		/// FileTypes. Underscores in a name become spaces to form the label, for example a name
		/// Video_Files gives the label "Video Files".
		/// </summary>
		private Dictionary<string, string> GetFileTypes() {
			
			if (_fileTypes != null) {
				return _fileTypes;
			}

			// Takes lockObject, not lockObject2, so this is never nested inside the lock used by
			// FileTypeDialogFilter.
			lock(lockObject) {

				if (_fileTypes == null) {

					
					Dictionary<string, string> fileTypes = new Dictionary<string, string>();			
					foreach(PropertyInfo p in typeof(FileTypes).GetProperties(BindingFlags.Public | BindingFlags.Static)) {
						if (p.PropertyType.FullName.Equals("System.String")) {
							string key = p.Name.Replace("_", " ");
							String value = (String)(typeof(FileTypes).InvokeMember(p.Name, BindingFlags.GetProperty | BindingFlags.Static | BindingFlags.Public, null, null, new object[0]));
							fileTypes.Add(key, value);
						}
					}
					_fileTypes = fileTypes;
				}
			}
			
			return _fileTypes;
		}
		
		/// <summary>
		/// Static and built once from the first instance's strings: loading another resource set
		/// later does not change the filter label.
		/// </summary>
		static string _fileTypeDialogFilter = null;
		public String FileTypeDialogFilter {
			get {
				if (_fileTypeDialogFilter != null) {
					return _fileTypeDialogFilter;
				}
				
				lock(lockObject2) {
					if (_fileTypeDialogFilter == null) {
						StringBuilder result = new StringBuilder();
						
						result.Append(GetString("Dialogs_AllSupportedFiles"));
						// The first entry labelled "all supported files" takes the patterns of every
						// supported type.
						result.Append("|").Append(string.Join(";", GetFileTypes().Values));
						// Produces "label|patterns" pairs separated by '|', the format file dialog
						// filters use.
						foreach(string key in GetFileTypes().Keys) {
							result.Append("|").Append(key);
							result.Append("|").Append(GetFileTypes()[key]);
						}
		
						_fileTypeDialogFilter = result.ToString();
					}
				}
				
				return _fileTypeDialogFilter;
			}
		}
		public bool IsSupportedFileType(FileInfo fi) {
			
			// Each value may hold several patterns separated by ';'; the first match returns true.
			foreach(String pattern in GetFileTypes().Values) {
				foreach(String filePattern in pattern.Split(";".ToCharArray())) {
					if (MatchFilePattern(fi, filePattern)) {
						return true;
					}
				}
			}
			return false;	
		}
		
		private static bool MatchFilePattern(FileInfo fi, string filePattern) {			
			// Only "*.ext" patterns count. The file extension is lower-cased before comparing, so
			// a pattern written with capitals never matches.
			return filePattern.StartsWith("*.") && fi.Extension.ToLowerInvariant().Equals(filePattern.Substring(1));
		}
    }
    
    /// <summary>
    /// Read-only descriptor that reads the value of its name from a ResourceManager's dictionary.
    /// </summary>
    public class MyPropertyDescriptor : PropertyDescriptor
    {
        private Type _componentType;
        private Type _propertyType;

        public MyPropertyDescriptor(string name, Type propertyType, Type componentType) :
            base(name, new Attribute[] { })
        {
            _propertyType = propertyType;
            _componentType = componentType;
        }

        public override bool CanResetValue(Object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get
            {
                return _componentType;
            }
        }

        public override object GetValue(Object component)
        {
            ResourceManager info = component as ResourceManager;
            if (info != null)
            {
                // Reads from the current dictionary, so after a reload binding sees the new
                // values.
                return info.Item(Name);
            }
            throw new NotImplementedException();
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override Type PropertyType
        {
            get { return _propertyType; }
        }

        public override void ResetValue(Object component)
        {
            throw new System.NotImplementedException();
        }

        public override void SetValue(Object component, Object value)
        {
            throw new NotImplementedException();
        }

        public override bool ShouldSerializeValue(Object component)
        {
            throw new NotImplementedException();
        }

        // Forces a ValueChanged event on the specified object.
        public void SendChangedEvents(Object component)
        {
            // Raising ValueChanged makes WPF re-read the bound value after the resources are
            // reloaded.
            OnValueChanged(component, new EventArgs());
        }
    }
}
