using System.Windows;

namespace IXVEVO
{
    public partial class MainWindow : Window
    {
        public MainWindow(MainViewModel vm, bool nonInteractive, bool userNotify, bool autoLaunchAfterShutdownUpdate)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
