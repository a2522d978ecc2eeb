/*
 * Draws the four movie theme buttons from userSetting.movieTheme. A click saves the new theme and
 * redraws all four, so only the button matching the saved value shows as selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BravaVex.MovieModeClass;

namespace BravaVex.Pages
{
    /// <summary>
    /// The four movie themes, stored in the user's movieTheme setting with MovieMode's constants.
    /// Works as GamePage does.
    /// </summary>
    public partial class MoviePage : UserControl
    {
        public MoviePage()
        {
            InitializeComponent();
            // This reads MainWindow.userSetting, which must already be loaded.
            updateButtons();
        }

        /// <summary>
        /// Redraws all four buttons from the saved setting; the chosen one gets its "_selected"
        /// image and the highlight colour.
        /// </summary>
        public void updateButtons()
        {
            updateButton(movieActionBG, movieActionTxt, "movie_action", MovieMode.MOVIE_ACTION);
            updateButton(movieScifiBG, movieScifiTxt, "movie_scifi", MovieMode.MOVIE_SCIFI);
            updateButton(movieThrillerBG, movieThrillerTxt, "movie_thriller", MovieMode.MOVIE_THRILLER);
            updateButton(movieDramaBG, movieDramaTxt, "movie_drama", MovieMode.MOVIE_DRAMA);
        }

        private void updateButton(ImageBrush background, TextBlock text, string image, int movieTheme)
        {
            // A movieTheme that matches none of the four constants leaves every button unselected.
            bool selected = MainWindow.userSetting.movieTheme == movieTheme;
            // The image is looked up in the BravaVex assembly's Resources folder. "movie_action",
            // for example, becomes movie_action_selected.png when chosen and movie_action.png
            // otherwise.
            background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/BravaVex;component/Resources/" + image + (selected ? "_selected.png" : ".png"), UriKind.RelativeOrAbsolute));
            text.Foreground = selected ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2B04FA")) : new SolidColorBrush(Colors.White);
        }

        private void setMovieTheme(int movieTheme)
        {
            // Set before updateButtons, which reads this value to decide which button is selected.
            MainWindow.userSetting.movieTheme = movieTheme;
            MainWindow.saveUserSetting();
            updateButtons();
        }

        private void movieActionBtn_Click(object sender, RoutedEventArgs e)
        {
            setMovieTheme(MovieMode.MOVIE_ACTION);
        }

        private void movieScifiBtn_Click(object sender, RoutedEventArgs e)
        {
            setMovieTheme(MovieMode.MOVIE_SCIFI);
        }

        private void movieThrillerBtn_Click(object sender, RoutedEventArgs e)
        {
            setMovieTheme(MovieMode.MOVIE_THRILLER);
        }

        private void movieDramaBtn_Click(object sender, RoutedEventArgs e)
        {
            setMovieTheme(MovieMode.MOVIE_DRAMA);
        }
    }
}
