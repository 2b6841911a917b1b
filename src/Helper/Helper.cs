namespace MP3D.Helper
{
    using MediaPortal.Configuration;
    using System.IO;

    /// <summary>
    /// Where MP3D keeps its files in MediaPortal's folders, and how embedded files get there.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The settings file in MediaPortal's config folder.
        /// </summary>
        public static string ConfigFile =>
            Path.Combine(Config.GetFolder(Config.Dir.Config), "MP3D.xml");

        /// <summary>
        /// The OSD skin file in the skin folder.
        /// </summary>
        public static string SkinFileOsd =>
            Path.Combine(Config.GetFolder(Config.Dir.Skin), "MP3D_OSD.xml");

        /// <summary>
        /// The skin's Media\MP3D folder, which holds MP3D's images.
        /// </summary>
        public static string SkinPathMedia =>
            Path.Combine(Config.GetFolder(Config.Dir.Skin), "Media", "MP3D");

        /// <summary>
        /// Writes an embedded resource of MP3D.dll to the file, creating its folder.
        /// </summary>
        public static void SaveResourceToFilename(string fileName, string resourceName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (Stream resource = typeof(Helper).Assembly.GetManifestResourceStream(resourceName))
            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                resource.CopyTo(file);
            }
        }
    }
}
