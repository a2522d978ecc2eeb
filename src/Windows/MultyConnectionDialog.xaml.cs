/*
 * Yes/no dialog: dragging its grid moves the window, on load it is positioned relative to
 * MainWindow.main, and its buttons report the answer through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace BravaVex.Windows
{
    public partial class MultyConnectionDialog : Window
    {
        public MultyConnectionDialog()
        {
            InitializeComponent();
        }

        private void grid_MouseDown(object sender, RoutedEventArgs e)
        {
            this.DragMove();
        }

        private void MultyConnectionDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Offsets the dialog by half of 700 minus half of 200 (250) down and half of 584 minus
            // half of 300 (142) across from the main window's corner.
            this.Top = MainWindow.main.Top + (700.0f/2.0f) - (200.0f / 2.0f);
            this.Left = MainWindow.main.Left + (584.0f / 2.0f) - (300.0f / 2.0f);
        }

        private void appCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void NO_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void YES_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
