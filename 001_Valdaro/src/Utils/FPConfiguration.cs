/*
 * Supplies the application's service URLs and refresh interval from the appSettings section of the
 * configuration file, and falls back to built-in defaults when a key is absent. Each public method
 * names one key and delegates to GetSetting.
 */
using System;
using System.Configuration;

namespace Valdaro.Utils
{
    public class FPConfiguration
    {
        public static string AdServerUrl()
        {
            return GetSetting("Valdaro.AdServerURL", "http://www.vendor.example/BroadcastChannel/{0}");
        }

        public static string TwitterIndexUrl()
        {
            return GetSetting("Valdaro.TwitterIndexURL", "http://www.vendor.example/Twitter/Index");
        }

        public static string TwitterSearchUrl()
        {
            return GetSetting("Valdaro.TwitterSearchURL", "http://www.vendor.example/Twitter/Search/{0}");
        }

        public static string MyValdaroUrl()
        {
            return GetSetting("Valdaro.MyValdaroURL", "https://www.myportal.example");
        }

        public static string ValdaroUrl()
        {
            return GetSetting("Valdaro.ValdaroURL", "http://www.vendor.example");
        }

        public static string ValdaroStoreURL()
        {
            return GetSetting("Valdaro.ValdaroStoreURL", "https://www.vendor.example");
        }

        public static string ValdaroInsecureStoreURL()
        {
            return GetSetting("Valdaro.ValdaroInsecureStoreURL", "http://www.vendor.example");
        }

        /// <summary>
        /// Falls back to 5 when the setting is not an integer, so a value of abc yields 5. Any
        /// integer that parses, including zero or a negative number, is returned as it is.
        /// </summary>
        public static int MyValdaroRefreshMinutes()
        {
            string minuteStr = GetSetting("Valdaro.MyValdaroRefreshMinutes", "5");
            int minsVal;
            if (Int32.TryParse(minuteStr, out minsVal))
            {
                return minsVal;
            }
            else
            {
                return 5;
            }
        }

        /// <summary>
        /// With no default, a missing setting always ends in the exception below.
        /// </summary>
        private static string GetSetting(string settingName)
        {
            return GetSetting(settingName, null);
        }

        /// <summary>
        /// Looks up the config value first and then the default. Only when both are null does it
        /// write to standard error and throw ConfigurationErrorsException. An empty string in the
        /// config counts as a value and is returned instead of the default.
        /// </summary>
        private static string GetSetting(string settingName, string defaultValue)
        {
            string val;
            
            val = ConfigurationManager.AppSettings.Get(settingName);
            if (val != null)
                return val;
            
            val = defaultValue;
            if (val != null)
                return val;
            
            Console.Error.WriteLine("Missing app setting - " + settingName);
            Console.Error.Flush();
            throw new ConfigurationErrorsException("Missing app setting - " + settingName);
        }
    }
}
