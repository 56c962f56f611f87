using System.Windows;

namespace DRABEVIK
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Every unhandled UI-thread exception is shown, then marked handled so the application
            // keeps running. Exceptions on worker threads never reach this event.
            MessageBox.Show(e.Exception.Message);
            e.Handled = true;
        }
    }
}
