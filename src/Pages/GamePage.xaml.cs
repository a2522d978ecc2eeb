/*
 * Lets the user pick one of four game themes and shows which one is chosen. The choice lives in
 * the static MainWindow.userSetting.gameTheme, so it is shared with the rest of the app. Each
 * button handler writes the new value and calls MainWindow.saveUserSetting, then runs
 * updateButtons. updateButtons reads the setting back and repaints the four images and labels. The
 * constructor also runs updateButtons so the page opens showing the stored theme.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace BravaVex.Pages
{
    public partial class GamePage : UserControl
    {
        /// <summary>
        /// These are the only values updateButtons recognises in gameTheme; any other stored value
        /// matches no case and leaves the images and text colours as the XAML set them.
        /// </summary>
        const int GAME_RPG = 0, GAME_SPORTS = 1, GAME_FPS = 2, GAME_CASUAL = 3;
        public GamePage()
        {
            // This must run before updateButtons, because the named images and text blocks it
            // writes to are created here and are null until then.
            InitializeComponent();
            updateButtons();
        }
        /// <summary>
        /// Each case assigns all four background images and all four text brushes. This clears the
        /// previous highlight as well as drawing the new one, and the result never depends on the
        /// prior state. For example, with gameTheme 2 only the FPS slot gets the _selected image
        /// and the #2B04FA brush, and the other three get the plain image and white text.
        /// </summary>
        public void updateButtons()
        {
            switch (MainWindow.userSetting.gameTheme)
            {
                case GAME_RPG:
                    gameRpgBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_rpg_selected.png", UriKind.RelativeOrAbsolute));
                    gameSportsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_sports.png", UriKind.RelativeOrAbsolute));
                    gameFpsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_fps.png", UriKind.RelativeOrAbsolute));
                    gameCasualBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_casual.png", UriKind.RelativeOrAbsolute));
                    // The selected label uses a brush parsed from the hex string, while the
                    // unselected labels use Colors.White; each case repeats this pattern for its
                    // own slot.
                    gameRpgTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2B04FA"));
                    gameSportsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameFpsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameCasualTxt.Foreground = new SolidColorBrush(Colors.White);
                    break;

                case GAME_SPORTS:
                    gameRpgBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_rpg.png", UriKind.RelativeOrAbsolute));
                    gameSportsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_sports_selected.png", UriKind.RelativeOrAbsolute));
                    gameFpsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_fps.png", UriKind.RelativeOrAbsolute));
                    gameCasualBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_casual.png", UriKind.RelativeOrAbsolute));
                    gameRpgTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameSportsTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2B04FA"));
                    gameFpsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameCasualTxt.Foreground = new SolidColorBrush(Colors.White);
                    break;
                case GAME_FPS:
                    gameRpgBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_rpg.png", UriKind.RelativeOrAbsolute));
                    gameSportsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_sports.png", UriKind.RelativeOrAbsolute));
                    gameFpsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_fps_selected.png", UriKind.RelativeOrAbsolute));
                    gameCasualBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_casual.png", UriKind.RelativeOrAbsolute));
                    gameRpgTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameSportsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameFpsTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2B04FA"));
                    gameCasualTxt.Foreground = new SolidColorBrush(Colors.White);
                    break;
                case GAME_CASUAL:
                    gameRpgBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_rpg.png", UriKind.RelativeOrAbsolute));
                    gameSportsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_sports.png", UriKind.RelativeOrAbsolute));
                    gameFpsBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_fps.png", UriKind.RelativeOrAbsolute));
                    gameCasualBG.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/game_casual_selected.png", UriKind.RelativeOrAbsolute));
                    gameRpgTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameSportsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameFpsTxt.Foreground = new SolidColorBrush(Colors.White);
                    gameCasualTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2B04FA"));
                    break;
            }
        }


        /// <summary>
        /// All four handlers follow the same order: store the value, save, then repaint.
        /// updateButtons reads the setting rather than taking a parameter, so the assignment must
        /// come before it or the old choice would be drawn.
        /// </summary>
        private void gameRpgBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.userSetting.gameTheme = GAME_RPG;
            // The save runs on every click, even when the same theme is chosen again.
            MainWindow.saveUserSetting();
            updateButtons();
        }

        private void gameSportsBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.userSetting.gameTheme = GAME_SPORTS;
            MainWindow.saveUserSetting();
            updateButtons();
        }

        private void gameFpsBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.userSetting.gameTheme = GAME_FPS;
            MainWindow.saveUserSetting();
            updateButtons();
        }

        /// <summary>
        /// The casual handler follows the same set, save and repaint pattern as the other three,
        /// using GAME_CASUAL.
        /// </summary>
        private void gameCasualBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.userSetting.gameTheme = GAME_CASUAL;
            MainWindow.saveUserSetting();
            updateButtons();
        }
    }
}
