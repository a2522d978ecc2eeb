using System.Windows;

namespace BravaVex
{
    /// <summary>
    /// Opens TutorialWindow, which opens MainWindow. MainWindow makes itself the application's main
    /// window, so closing it ends the program even while SettingWindow is hidden.
    /// </summary>
    public partial class App : Application
    {
    }
}
