using System;
using System.Windows;
using MelviDor;
using QuintInterfaces;

namespace ComHost
{
    /// <summary>
    /// Does what a host program does to start the viewer: ComHost LANGUAGE KEY, where the key is
    /// the host's licence key.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ComHost <language, e.g. en> <licence key>");
                return 2;
            }

            Application app = new Application();
            IQuint3DComExport quint = new Quint3DComExport();

            // StartApplication leaves error as it is when the licence check refuses the key.
            int error = -1;
            quint.StartApplication(args[0], args[1], ref error);
            if (error == -1)
            {
                Console.Error.WriteLine("The viewer did not start: the licence check refused the key.");
                return 1;
            }
            if (error != 0)
            {
                // 100: the window could not be created.
                Console.Error.WriteLine("The viewer did not start: StartApplication reported error " + error + ".");
                return 1;
            }

            quint.ShowForm(ref error);
            quint.SetModel("male", ref error);
            // Runs until the viewer's window, the last one, is closed.
            return app.Run();
        }
    }
}
