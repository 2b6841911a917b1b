using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MP3D.Configuration
{
    /// <summary>
    /// The texts shown to the user, looked up by name in the English strings file embedded in MP3D.dll.
    /// </summary>
    public static class Translations
    {
        private static Dictionary<string, string> strings;

        /// <summary>
        /// The text for the name, or the name itself when the strings file has none.
        /// </summary>
        public static string GetByName(string name)
        {
            if (strings == null)
                strings = Load();

            string text;
            return name != null && strings.TryGetValue(name, out text) ? text : name;
        }

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            XmlDocument document = new XmlDocument();
            using (Stream stream = typeof(Translations).Assembly.GetManifestResourceStream("MP3D.Language.English.xml"))
            {
                document.Load(stream);
            }
            foreach (XmlElement element in document.SelectNodes("/strings/string"))
            {
                loaded[element.GetAttribute("name")] = element.InnerText;
            }
            return loaded;
        }
    }
}
