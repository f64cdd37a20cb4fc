/*
 * Starts the WPF application: Main creates the App, InitializeComponent sets Window1.xaml as the
 * startup window, and Run opens it and blocks until the application shuts down.
 */
namespace RedBlackTreeSimulator {
    using System;
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main() {
            RedBlackTreeSimulator.App app = new RedBlackTreeSimulator.App();
            // This must come before Run, because Run opens the window named in StartupUri.
            app.InitializeComponent();
            app.Run();
        }
    }
}
