using System.Windows;

namespace IXVEVO
{
    public partial class WindowWarning : Window
    {
        // 1 when the user cancels or closes the dialog, 0 when the user continues.
        public int ret = 1;

        public WindowWarning(string message, string title, string productName)
        {
            InitializeComponent();
            Title = title;
            Message.Text = message;
            ProductName.Text = productName;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // This is set before Close because the caller reads ret only after ShowDialog returns.
            ret = 0;
            Close();
        }
    }
}
