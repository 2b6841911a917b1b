// Stand-in for MediaPortal's MediaPortal.Configuration and MediaPortal.Profile (Utils.dll): the host's folders,
// all under one base folder, and its settings, kept in memory and shared by every Settings instance.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaPortal.Configuration
{
    public static class Config
    {
        public enum Dir
        {
            Config,
            Skin
        }

        static Config()
        {
            BasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaPortal");
        }

        /// <summary>
        /// The folder that holds all of the host's folders.
        /// </summary>
        public static string BasePath { get; set; }

        public static string GetFolder(Dir directory)
        {
            string folder = Path.Combine(BasePath, directory.ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

namespace MediaPortal.Profile
{
    public class Settings
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValueAsString(string section, string entry, string strDefault)
        {
            string value;
            lock (values)
                return values.TryGetValue(section + "/" + entry, out value) ? value : strDefault;
        }

        public bool GetValueAsBool(string section, string entry, bool bDefault)
        {
            string value = GetValueAsString(section, entry, null);
            return value == null ? bDefault : value == "yes";
        }

        public void SetValue(string section, string entry, object objValue)
        {
            lock (values)
                values[section + "/" + entry] = Convert.ToString(objValue);
        }

        public void SetValueAsBool(string section, string entry, bool bValue)
        {
            SetValue(section, entry, bValue ? "yes" : "no");
        }
    }

    /// <summary>
    /// MediaPortal.xml, the host's main settings.
    /// </summary>
    public class MPSettings : Settings
    {
    }
}
