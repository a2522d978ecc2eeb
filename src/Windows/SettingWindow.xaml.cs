/*
 * Hosts a supplied SettingPage inside a draggable window that is hidden instead of destroyed when
 * closed, so the same window and page can be shown again later.
 */
using BravaVex.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BravaVex.Windows
{
    /// <summary>
    /// Interaction logic for SettingWindow.xaml
    /// </summary>
    public partial class SettingWindow : Window
    {
        private string Version = "V1.4.1";
        public SettingPage settingPage;

        public SettingWindow(SettingPage settingPage)
        {
            this.settingPage = settingPage;
            InitializeComponent();

            DwmDropShadow.DropShadowToWindow(this);

            // The close is cancelled and the window hidden, which keeps it reusable. Before
            // hiding, the handler runs the same teardown as appCloseBtn_Click: it clears the main
            // window's flag, stops the page's player, restores play mode and collapses the latency
            // expander.
            Closing +=delegate (object s, System.ComponentModel.CancelEventArgs e)
            {
                MainWindow.main.settingWindowOn = false;
                settingPage.stopPlayer();
                settingPage.Restore_PlayMode();
                settingPage.latencyExpander.IsExpanded = false;

                Hide();
                e.Cancel = true;
            };

            init();
        }

        private void init()
        {
            VersionTxt.Text = Version;
            // Clearing first makes the settings page the grid's only child.
            settingPageGrid.Children.Clear();
            settingPageGrid.Children.Add(settingPage);
        }

        private void grid_MouseDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void appCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main.settingWindowOn = false;
            settingPage.stopPlayer();
            settingPage.Restore_PlayMode();
            settingPage.latencyExpander.IsExpanded = false;

            Hide();
        }

        private void settingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens 120 units right of and below the main window's current position.
            Top = MainWindow.main.Top + 120;
            Left = MainWindow.main.Left + 120;
        }
    }
}
