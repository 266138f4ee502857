/*
 * Starts the WPF application: Main shows a splash image, creates App, sets MainWindow.xaml as the
 * startup window and runs it. App also holds the shared engine instance in static members.
 */
using System;
using System.Windows;
using QuintEngine;
using System.Diagnostics;

namespace QuintGUI
{
    public class App : System.Windows.Application
    {
        public App()
        {
        }
        public static bool UseDefaultTransparency = false;

        /// <summary>
        /// This reads through control, so Control must be assigned before it is used.
        /// </summary>
        public static EngineSettings EngineSettings { get { return control.ESettings; } }

        public static QuintEngine.QuintEngine control;

        public static QuintEngine.QuintEngine Control { get { return control; } set { control = value; } }
    
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            SplashScreen SplashScreen = new SplashScreen("images/splash.jpg");
            // Passing true makes WPF close the splash image automatically once the application has
            // loaded.
            SplashScreen.Show(true);
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
