using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BravaVex.Pages
{
    /// <summary>
    /// Chooses which of the ten rhythm patterns MusicMode plays while locked, and in what order.
    /// </summary>
    public partial class MusicRhythmPage : UserControl
    {
        /// <summary>
        /// Index 0 set to 1 switches the chosen rhythms off. Index n, 1 to 10, is the order number
        /// of rhythm n, and 0 means not chosen.
        /// </summary>
        public static int[] RhythmOption = new int[11];
        /// <summary>
        /// The rhythm MusicMode plays now; 0 is the pattern it builds from the detected beats.
        /// </summary>
        public static int SelectedRhythm = 0;

        public MusicRhythmPage()
        {
            InitializeComponent();
            RhythmOption[0] = MainWindow.userSetting.rhythmMode;
            rhythmOnCheck.IsChecked = RhythmOption[0] == 0;
            updateButtons();
        }

        private void updateButtons()
        {
            foreach (Button button in rhythmGrid.Children)
            {
                int rhythm = int.Parse((string)button.Tag);
                int order = RhythmOption[rhythm];
                button.Content = (order == 0) ? "Rhythm " + rhythm : "Rhythm " + rhythm + "  (" + order + ")";
                button.Foreground = (order == 0) ? new SolidColorBrush(Colors.Black) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));
            }
        }

        private void rhythmOnCheck_Click(object sender, RoutedEventArgs e)
        {
            RhythmOption[0] = (rhythmOnCheck.IsChecked == true) ? 0 : 1;
            MainWindow.userSetting.rhythmMode = RhythmOption[0];
            MainWindow.saveUserSetting();
            MainWindow.main.musicMode.rhythmDataChanged();
        }

        /// <summary>
        /// An unchosen rhythm gets the next order number; a chosen one is taken out.
        /// </summary>
        private void rhythmBtn_Click(object sender, RoutedEventArgs e)
        {
            int rhythm = int.Parse((string)((Button)sender).Tag);
            if (RhythmOption[rhythm] == 0)
            {
                int lastOrder = 0;
                for (int i = 1; i < RhythmOption.Length; i++)
                {
                    lastOrder = Math.Max(lastOrder, RhythmOption[i]);
                }
                RhythmOption[rhythm] = lastOrder + 1;
            }
            else
            {
                RhythmOption[rhythm] = 0;
            }
            updateButtons();
            MainWindow.main.musicMode.rhythmDataChanged();
        }
    }
}
