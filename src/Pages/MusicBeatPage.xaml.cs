/*
 * Shows and edits two user settings, beat style and beat reverb, as groups of image buttons with
 * one button per group shown as selected. Both settings live in the static MainWindow.userSetting.
 * init paints the buttons from the stored values. Each click handler changes one value, repaints
 * its whole group and then calls MainWindow.saveUserSetting. A selected button gets its "_clicked"
 * image and #2803ED text, and the others get the plain image and white text, so init and the
 * handlers must use the same pairs or a reloaded page will look different from one just clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BravaVex.Pages
{
    /// <summary>
    /// MusicBeatPage.xaml 的交互逻辑
    /// </summary>
    public partial class MusicBeatPage : UserControl
    {
        public MusicBeatPage()
        {
            this.InitializeComponent();
            // init runs after InitializeComponent because the named brushes and text blocks it
            // sets only exist once the XAML has been loaded.
            init();
        }

        /// <summary>
        /// Paints both button groups from the stored settings. Style 1 selects Normal and style 2
        /// selects Off. Reverb 0, 1, 2 and 3 select Off, Weak, Normal and Strong in that order. A
        /// value outside these cases matches no case, so that group keeps whatever images and
        /// colors it already has, which on the first call are the ones set when the XAML was
        /// loaded.
        /// </summary>
        public void init()
        {
            switch (MainWindow.userSetting.beatStyle)
            {
                // Example: beatStyle 1 gives the Normal button the _clicked image and #2803ED
                // text, and gives Off the plain image and white text; case 2 is the mirror of
                // this.
                case 1:
                    // Pack URIs load images built into the BravaVex assembly as resources; a new
                    // BitmapImage is created on every repaint.
                    beatstyleNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_normal_clicked.png", UriKind.RelativeOrAbsolute));
                    beatstyleOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_off.png", UriKind.RelativeOrAbsolute));
                    // ColorConverter.ConvertFromString returns object, so the cast to Color is
                    // needed before the brush can be built.
                    beatstyleNormalTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));
                    beatstyleOffTxt.Foreground = new SolidColorBrush(Colors.White);
                    break;
                case 2:
                    beatstyleNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_normal.png", UriKind.RelativeOrAbsolute));
                    beatstyleOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_off_clicked.png", UriKind.RelativeOrAbsolute));
                    beatstyleNormalTxt.Foreground = new SolidColorBrush(Colors.White);
                    beatstyleOffTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));
                    break;
            }

            // Every reverb case sets all four buttons, not just the selected one, so a repaint
            // from any earlier state leaves only one of them looking selected.
            switch (MainWindow.userSetting.beatReverb)
            {
                case 0:
                    beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                    beatreverbOffTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                    beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);

                    break;
                // Case 1 highlights Weak; the other three buttons get the plain rectangle and
                // white text.
                case 1:
                    beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                    beatreverbWeakTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                    beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);

                    break;
                case 2:
                    MainWindow.userSetting.beatReverb = 2;
                    beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                    beatreverbNormalTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                    beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);

                    break;
                // Case 3 highlights Strong and resets Off, Weak and Normal.
                case 3:
                    beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                    beatreverbStrongTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                    beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                    beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                    beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);

                    break;
            }
        }

        /// <summary>
        /// Selects the Normal style. It acts only when the stored style is 2, so a click on the
        /// already selected button neither repaints nor saves. If the style holds any value other
        /// than 1 or 2, this button does nothing.
        /// </summary>
        private void beatstyleNormalBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatStyle == 2)
            {
                MainWindow.userSetting.beatStyle = 1;
                beatstyleNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_normal_clicked.png", UriKind.RelativeOrAbsolute));
                beatstyleOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_off.png", UriKind.RelativeOrAbsolute));
                beatstyleNormalTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));
                beatstyleOffTxt.Foreground = new SolidColorBrush(Colors.White);
                // Saving comes after both the setting and the images have been updated, and
                // happens only on a real change.
                MainWindow.saveUserSetting();
            }
        }

        /// <summary>
        /// Mirror of the Normal handler: it switches only from 1 to 2 and uses the same images and
        /// colors as case 2 in init.
        /// </summary>
        private void beatstyleOffBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatStyle == 1)
            {
                MainWindow.userSetting.beatStyle = 2;
                beatstyleOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_off_clicked.png", UriKind.RelativeOrAbsolute));
                beatstyleNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatstyle_normal.png", UriKind.RelativeOrAbsolute));
                beatstyleNormalTxt.Foreground = new SolidColorBrush(Colors.White);
                beatstyleOffTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));
                MainWindow.saveUserSetting();
            }
        }

        /// <summary>
        /// Unlike the style buttons, each reverb handler only checks that the stored value differs
        /// from its own. It therefore takes effect from any stored value, including one outside 0
        /// to 3, and it repaints all four buttons so the earlier selection is cleared.
        /// </summary>
        private void beatreverbOffBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatReverb != 0)
            {
                MainWindow.userSetting.beatReverb = 0;
                beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                beatreverbOffTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);
                // Called only when the value has changed, so repeated clicks on the selected
                // button do not save again.
                MainWindow.saveUserSetting();
            }
        }

        /// <summary>
        /// Sets reverb to 1 with the same steps as the Off handler, matching case 1 in init.
        /// </summary>
        private void beatreverbWeakBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatReverb != 1)
            {
                MainWindow.userSetting.beatReverb = 1;
                beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                beatreverbWeakTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);
                MainWindow.saveUserSetting();
            }
        }

        /// <summary>
        /// Sets reverb to 2, matching case 2 in init.
        /// </summary>
        private void beatreverbNormalBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatReverb != 2)
            {
                MainWindow.userSetting.beatReverb = 2;
                beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                beatreverbNormalTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbStrongTxt.Foreground = new SolidColorBrush(Colors.White);
                MainWindow.saveUserSetting();
            }
        }

        /// <summary>
        /// Sets reverb to 3, matching case 3 in init.
        /// </summary>
        private void beatreverbStrongBtn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.userSetting.beatReverb != 3)
            {
                MainWindow.userSetting.beatReverb = 3;
                beatreverbStrongBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect_clicked.png", UriKind.RelativeOrAbsolute));
                beatreverbStrongTxt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2803ED"));

                beatreverbOffBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbOffTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbWeakBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbWeakTxt.Foreground = new SolidColorBrush(Colors.White);

                beatreverbNormalBG.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/BravaVex;component/Resources/beatreverb_rect.png", UriKind.RelativeOrAbsolute));
                beatreverbNormalTxt.Foreground = new SolidColorBrush(Colors.White);
                MainWindow.saveUserSetting();
            }
        }
    }
}
