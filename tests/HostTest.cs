using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Player.Subtitles;
using MediaPortal.Profile;
using MP3D.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MP3D.Tests
{
    /// <summary>
    /// Runs MP3D in the example's host, in a folder of its own, with the output captured and dialog
    /// answers fed as input. The host's state is static, so each test starts from a host without plug-ins.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "mp3d-" + Guid.NewGuid().ToString("N"));
        protected Host Host;
        private readonly TextWriter originalOut = Console.Out;
        private readonly TextReader originalIn = Console.In;
        private StringWriter output = new StringWriter();

        protected HostTest()
        {
            Reset();
            Console.SetOut(output);
        }

        /// <summary>
        /// What was printed since the last Run.
        /// </summary>
        protected string Output
        {
            get { return output.ToString(); }
        }

        /// <summary>
        /// MediaPortal closes, with the plug-in stopped and its settings saved, and starts again.
        /// </summary>
        protected void Restart()
        {
            Host.Plugin.Stop();
            Reset();
            Start();
        }

        protected string SettingsFile
        {
            get { return Path.Combine(Folder, "Config", "MP3D.xml"); }
        }

        protected static Configuration.Configuration Defaults()
        {
            Configuration.Configuration settings = new Configuration.Configuration();
            settings.Initialize();
            return settings;
        }

        protected Configuration.Configuration LoadSettings()
        {
            using (FileStream stream = File.OpenRead(SettingsFile))
                return (Configuration.Configuration)new XmlSerializer(typeof(Configuration.Configuration)).Deserialize(stream);
        }

        protected void SaveSettings(Configuration.Configuration settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            using (FileStream stream = File.Create(SettingsFile))
                new XmlSerializer(typeof(Configuration.Configuration)).Serialize(stream, settings);
        }

        public void Dispose()
        {
            if (Host != null)
                Host.Plugin.Stop();
            Console.SetOut(originalOut);
            Console.SetIn(originalIn);
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        protected void Start()
        {
            Host = new Host(Folder);
        }

        /// <summary>
        /// Runs the commands, one a line, with the dialog answers as the input, and returns what they printed.
        /// </summary>
        protected string Run(string commands, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            output = new StringWriter();
            Console.SetOut(output);
            foreach (string command in commands.Split('\n'))
                Host.Execute(command);
            return output.ToString();
        }

        private static void Reset()
        {
            foreach (Type type in new[] { typeof(GUIWindowManager), typeof(g_Player) })
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                    field.SetValue(null, null);
            }
            g_Player.Stop();
            SubEngine.engine = null;
            GUIPropertyManager.SetProperty("#TV.View.channel", string.Empty);
            new MPSettings().SetValue("subtitles", "engine", "MPC-HC");
        }
    }
}
