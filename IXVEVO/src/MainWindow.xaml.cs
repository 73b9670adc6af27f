/*
 * Code-behind of the main window, which binds to a MainViewModel and shows or hides controls by
 * launch mode. Install runs the view model's install on a worker thread while a progress bar
 * shows. It then sets the application's exit code from the result and reports a failure. When
 * pieces were staged, it asks whether to update at shutdown.
 */
using System.Threading.Tasks;
using System.Windows;

namespace IXVEVO
{
    public partial class MainWindow : Window
    {
        private readonly MainViewModel vm;

        // nonInteractive: progress only; userNotify: the update's approximate time, Install and Later;
        // autoLaunchAfterShutdownUpdate: the versions read after the update at shutdown, and Close.
        public MainWindow(MainViewModel vm, bool nonInteractive, bool userNotify, bool autoLaunchAfterShutdownUpdate)
        {
            InitializeComponent();
            DataContext = this.vm = vm;
            // Update now starts selected unless the view model was set for an offline update.
            UpdateNow.IsChecked = !vm.Radio_UpdateOffline;
            NotifyText.Visibility = LaterButton.Visibility = userNotify ? Visibility.Visible : Visibility.Collapsed;
            CloseButton.Visibility = autoLaunchAfterShutdownUpdate ? Visibility.Visible : Visibility.Collapsed;
            if (autoLaunchAfterShutdownUpdate || nonInteractive)
            {
                // Neither the post-update view nor a non-interactive run offers Install or the
                // staging choice.
                InstallButton.Visibility = StageChoice.Visibility = Visibility.Collapsed;
            }
            if (nonInteractive)
            {
                Buttons.Visibility = Visibility.Collapsed;
            }
        }

        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the buttons and the stage choice prevents a second install from starting
            // while one runs.
            Buttons.IsEnabled = StageChoice.IsEnabled = false;
            ProgressBarStatus.Visibility = Visibility.Visible;
            // Task.Run keeps the window responsive, and await resumes on the UI thread, so the
            // controls can be changed afterwards.
            bool success = await Task.Run(() => vm.Install(true));
            ProgressBarStatus.Visibility = Visibility.Hidden;
            Buttons.IsEnabled = StageChoice.IsEnabled = true;
            ((App)Application.Current).ReturnCode = success ? App.ExitCode.ERROR_SUCCESS : App.ExitCode.ERROR_INSTALL_FAILED;
            if (!success)
            {
                MessageBox.Show(this, Strings.Error_Install, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            if (vm.RemainUserToShutDownUpdate)
            {
                WindowWarning question = new WindowWarning(Strings.Question_ShutdownUpdate, Strings.Warning_Title_Peripheral, vm.Configuration.ProjectName) { Owner = this };
                question.ShowDialog();
                // ret is 0 only after Continue, while closing the dialog keeps 1.
                // SetUpdateShutDown(false) arranges the update at shutdown without shutting down
                // now.
                if (question.ret == 0)
                {
                    vm.SetUpdateShutDown(false);
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
