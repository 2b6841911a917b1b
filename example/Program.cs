namespace MP3D.Example
{
    using MediaPortal.Configuration;
    using System;
    using System.IO;

    public static class Program
    {
        /// <summary>
        /// Runs MP3D as MediaPortal would, with MediaPortal's folders under the folder given, else
        /// beside the program, and reads commands from standard input. With config after the folder,
        /// opens MP3D's setup dialog as MediaPortal's configuration program does, a run of its own in
        /// which the plug-in is not started, and ends when the dialog closes.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaPortal");
            if (args.Length > 1 && args[1] == "config")
            {
                Config.BasePath = folder;
                Plugin.Main();
                return;
            }
            Host host = new Host(folder);
            Console.WriteLine("MP3D started. Type help for the commands.");
            // The end of the input quits, as MediaPortal stops its plug-ins when it closes.
            while (host.Execute(Console.ReadLine() ?? "quit"))
            {
            }
        }
    }
}
