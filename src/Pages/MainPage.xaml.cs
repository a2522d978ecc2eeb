/*
 * Highlights the chosen play mode and shows that mode's page. A mode button saves playMode, has
 * MainWindow init that mode, then redraws. MainWindow's loop reads playMode on each tick, so the
 * switch takes effect on the next tick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BravaVex.Pages
{
    /// <summary>
    /// The device name, the Bluetooth status line, and the three mode buttons with the page of the
    /// chosen mode underneath.
    /// </summary>
    public partial class MainPage : UserControl
    {
        MusicPage musicPage;
        MoviePage moviePage;
        GamePage gamePage;

        public MainPage()
        {
            // Each page is built once and swapped in and out of modePageGrid on each redraw.
            musicPage = new MusicPage();
            moviePage = new MoviePage();
            gamePage = new GamePage();

            InitializeComponent();
            // This reads MainWindow.userSetting, so MainPage can only be built after the settings
            // are loaded.
            init();
        }

        /// <summary>
        /// Redraws the mode buttons and the page of the current playMode from userSetting.
        /// </summary>
        public void init()
        {
            int playMode = MainWindow.userSetting.playMode;
            musicTxt.Foreground = modeBrush(playMode == 0);
            movieTxt.Foreground = modeBrush(playMode == 1);
            gameTxt.Foreground = modeBrush(playMode == 2);

            // A WPF element can have only one parent, so the old page is removed before one is
            // added.
            modePageGrid.Children.Clear();
            // A playMode outside 0 to 2 leaves no page shown and no button highlighted.
            switch (playMode)
            {
                case 0:
                    musicPage.init();
                    modePageGrid.Children.Add(musicPage);
                    break;
                case 1:
                    moviePage.updateButtons();
                    modePageGrid.Children.Add(moviePage);
                    break;
                case 2:
                    gamePage.updateButtons();
                    modePageGrid.Children.Add(gamePage);
                    break;
            }
        }

        private static Brush modeBrush(bool selected)
        {
            return selected ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED")) : new SolidColorBrush(Colors.White);
        }

        private void setPlayMode(int playMode)
        {
            MainWindow.userSetting.playMode = playMode;
            // Saving comes first, so the restored setting matches the mode that is then inited.
            MainWindow.saveUserSetting();
            MainWindow.main.initPlayMode();
            init();
        }

        private void musicBtn_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(0);
        }

        private void movieBtn_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(1);
        }

        private void gameBtn_Click(object sender, RoutedEventArgs e)
        {
            setPlayMode(2);
        }
    }
}
