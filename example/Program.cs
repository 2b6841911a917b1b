namespace MP3D.Example
{
    using System;
    using System.IO;

    public static class Program
    {
        /// <summary>
        /// Runs MP3D as MediaPortal would, with MediaPortal's folders under the folder given, else
        /// beside the program, and reads commands from standard input.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaPortal");
            Host host = new Host(folder);
            Console.WriteLine("MP3D started. Type help for the commands.");
            // The end of the input quits, as MediaPortal stops its plug-ins when it closes.
            while (host.Execute(Console.ReadLine() ?? "quit"))
            {
            }
        }
    }
}
