using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JSD60Lib.Model;


namespace JSD60
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }

      
        private void app_Startup(object sender, StartupEventArgs e)
        {
            // Registered at startup so UI-thread exceptions are logged instead of ending the
            // process.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // The language comes from the start arguments as in the SetIP tool: de-DE, es-ES or
            // fr-FR, anything else English. The texts read in code follow it too.
            AppSettings.selectedLanguage = "en-EN";
            foreach (string arg in e.Args)
                if (arg == "de-DE" || arg == "es-ES" || arg == "fr-FR")
                {
                    AppSettings.selectedLanguage = arg;
                    JSD60.Properties.Resources.Culture = new CultureInfo(arg);
                }
            JSDDataSource.Instance.SetLangauge(AppSettings.selectedLanguage);
        }

        /// <summary>
        /// A delegate wrapper for exception handler.
        /// Only exceptions in GUI thread can be handled here
        /// exceptions in ThreadPool are not handled here 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Logging is posted to run after the handler returns rather than inside it.
            SynchronizationContext.Current.Post(a => JSDDataSource.Instance.LogException(e.Exception), null);

            // Marking the exception handled keeps the application running after it is logged.
            e.Handled = true;
        }
    }
}
