/*
 * Type initialization finds a resource assembly. It first looks among the loaded assemblies for
 * one with an XmlnsDefinition attribute whose XML namespace is "Resources", otherwise it loads
 * "Valdaro.Resources". From that assembly it takes the types named Resources and FileTypes.
 * GetString reads a public static property of Resources by name through reflection. GetFileTypes
 * builds a cached name-to-patterns map once from the string properties of FileTypes.
 * FileTypeDialogFilter and IsSupportedFileType both work from that map. Each cache uses
 * double-checked locking with its own lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Markup;
using System.Security.Policy;
using System.IO;

namespace Valdaro.Utils
{
    public class ValdaroResources
    {
        #region Member private variables

        /// <summary>
        /// Supplies GetString; if it stays null, every lookup returns an empty string.
        /// </summary>
        private static Type accessorType = null;
        /// <summary>
        /// The type whose static string properties define the file categories read by GetFileTypes.
        /// </summary>
        private static Type fileTypeAccessorType = null;
        private static object lockObject = new object();
        private static object lockObject2 = new object();
        /// <summary>
        /// Built once by GetFileTypes, then shared by all callers.
        /// </summary>
        private static Dictionary<String, String> _fileTypes = null;
        private static String _fileTypeDialogFilter = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Use reflection to dynamically load the appropriate resource assembly
        /// </summary>
        static ValdaroResources()
        {
            // First, get the list of assemblies in the app domain and look for one
            // with the correct XmlnsDefinition attribute
            AppDomain currentDomain = AppDomain.CurrentDomain;
            Assembly resourcesAssembly = null;
            Assembly[] assemblies = currentDomain.GetAssemblies();
            // Stops at the first assembly carrying a matching attribute; the inner break leaves
            // the attribute loop and the outer check leaves the assembly loop.
            foreach (Assembly asm in assemblies)
            {
                object[] objects = asm.GetCustomAttributes(false);
                foreach (object obj in objects)
                {
                    if (typeof(XmlnsDefinitionAttribute).IsInstanceOfType(obj))
                    {
                        XmlnsDefinitionAttribute definition = (XmlnsDefinitionAttribute)obj;
                        if (definition.XmlNamespace.Equals("Resources"))
                        {
                            resourcesAssembly = asm;
                            break;
                        }
                    }
                }

                if (resourcesAssembly != null)
                {
                    break;
                }
            }

            if (resourcesAssembly == null)
            {
                ValdaroTrace.Instance.TraceInfo("Attempting to load default resource assembly");
                Evidence baseEvidence = currentDomain.Evidence;
                try
                {
                    resourcesAssembly = Assembly.Load("Valdaro.Resources", baseEvidence);
                }
                catch (Exception)
                {
                    ValdaroTrace.Instance.TraceCritical("Unable to locate resource assembly");
                    // The rethrow makes type initialization fail, so every later use of this class
                    // throws TypeInitializationException.
                    throw;
                }
            }

            // Now get an accessor class, which will provide the string definitions
            ValdaroTrace.Instance.TraceInfo("Locating resources in assembly " + resourcesAssembly.FullName);
            Type[] types = null;
            try
            {
                types = resourcesAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException rtle)
            {
                // On a partial load, the types that did load are kept; missing entries come back
                // as null and are skipped below.
                types = rtle.Types ?? new Type[0];
                Exception[] types2 = rtle.LoaderExceptions;
                foreach (Exception x in types2)
                {
                    ValdaroTrace.Instance.TraceInfo("Unable to load type: " + x.Message);
                }
            }
            foreach (Type t in types)
            {
                if (t == null)
                {
                    continue;
                }
                // If several types share one of these names, the last one found wins.
                if (t.Name.Equals("Resources"))
                {
                    accessorType = t;
                }
                else if (t.Name.Equals("FileTypes"))
                {
                    fileTypeAccessorType = t;
                }
            }
            if ((accessorType == null) || (fileTypeAccessorType == null))
            {
                ValdaroTrace.Instance.TraceCritical("Unable to locate reources");
            }
        }

        #endregion

        #region Public methods

        public static string GetString(string name)
        {
            if (accessorType != null)
            {
                try
                {
                    // The property name must match exactly. A missing property or a non-string
                    // value throws, and is turned into an empty string below.
                    String s = (String)accessorType.InvokeMember(name, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static, null, null, new Object[] { });
                    return s;
                }
                catch (Exception)
                {
                    ValdaroTrace.Instance.TraceInfo("Unable to get resource string for " + name);
                    return "";
                }
            }

            return "";
        }

        public static Dictionary<String, String> GetFileTypes()
        {
            // Fast path without locking once the map is published.
            if (_fileTypes != null)
            {
                return _fileTypes;
            }

            lock (lockObject)
            {
                if (_fileTypes == null)
                {
                    Dictionary<String, String> fileTypes = new Dictionary<string, string>();
                    PropertyInfo[] fileTypePropertyInfos = fileTypeAccessorType.GetProperties(BindingFlags.Static | BindingFlags.Public);
                    foreach (PropertyInfo propInfo in fileTypePropertyInfos)
                    {
                        // Only string-typed properties become categories.
                        if (propInfo.PropertyType.FullName.Equals("System.String"))
                        {
                            // remove underscore
                            String key = propInfo.Name.Replace("_", " ");

                            // get value from accessor
                            String value = (String)fileTypeAccessorType.InvokeMember(propInfo.Name,
                                BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static,
                                null, null, new Object[] { });

                            fileTypes.Add(key, value);
                        }
                    }

                    // The field is assigned only after the dictionary is complete, so lock-free
                    // readers never see a partly filled map.
                    _fileTypes = fileTypes;
                }
            }

            return _fileTypes;
        }

        public static String FileTypeDialogFilter
        {
            get
            {
                if (_fileTypeDialogFilter != null)
                {
                    return _fileTypeDialogFilter;
                }

                lock (lockObject2)
                {
                    if (_fileTypeDialogFilter == null)
                    {
                        StringBuilder dialogFilter = new StringBuilder();

                        // The result alternates description and pattern, separated by "|". For
                        // example, a category "Image Files" with "*.png;*.jpg" yields "<all
                        // supported>|*.*|Image Files|*.png;*.jpg".
                        dialogFilter.Append(ValdaroResources.GetString("Dialogs_AllSupportedFiles"));
                        dialogFilter.Append("|*.*");

                        foreach (String key in GetFileTypes().Keys)
                        {
                            dialogFilter.Append("|").Append(key);
                            // Each call returns the cached map, so looking it up twice per key
                            // does not rebuild it.
                            dialogFilter.Append("|").Append(GetFileTypes()[key]);
                        }

                        _fileTypeDialogFilter = dialogFilter.ToString();
                    }
                }

                return _fileTypeDialogFilter;
            }
        }

        public static bool IsSupportedFileType(FileInfo fi)
        {
            foreach (String categoryValue in GetFileTypes().Values)
            {
                // A category value holds several patterns separated by semicolons.
                String[] filePatterns = categoryValue.Split(";".ToCharArray());
                foreach (String filePattern in filePatterns)
                {
                    if (MatchFilePattern(fi, filePattern))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool MatchFilePattern(FileInfo fi, String filePattern)
        {
            // Only patterns of the form "*.ext" can match. Substring(1) keeps the dot, so "*.png"
            // compares ".png" with the lowercased extension, and a pattern containing uppercase
            // letters never matches.
            if (filePattern.StartsWith("*."))
            {
                return fi.Extension.ToLowerInvariant().Equals(filePattern.Substring(1));
            }

            return false;
        }

        #endregion
    }
}
