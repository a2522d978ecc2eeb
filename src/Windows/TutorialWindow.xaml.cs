/*
 * Shows a five-slide video tutorial that the user steps through with back and next buttons, then
 * opens the main window. The slides sit side by side in videoGrid, and each step animates its left
 * margin by 1168 units, so slide n rests at a margin of -1168·n from the start. The slide index
 * and the isAnimating flag keep the dot indicator and the back and skip buttons in step, and they
 * block new steps until the running animation ends. Each video loops through its Ended handler.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BravaVex.Windows
{
    /// <summary>
    /// Interaction logic for TutorialWindow.xaml
    /// </summary>
    public partial class TutorialWindow : Window
    {
        private MainWindow mainWindow;
        public TutorialWindow()
        {
            InitializeComponent();
            // Sources are set only if tutorial.mp4 exists. The other four videos get their sources
            // only after the first video has opened.
            if (File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\tutorial.mp4"))
            {
                mediaView.Source = new Uri(Directory.GetCurrentDirectory() + "\\Resources\\tutorial.mp4", UriKind.RelativeOrAbsolute);
                mediaView.MediaOpened += delegate (object s, RoutedEventArgs e) 
                {
                    mediaView.Play();
                    // 첫페이지
                    mediaView1.Source = new Uri(Directory.GetCurrentDirectory() + "\\Resources\\tutorial1.mp4", UriKind.RelativeOrAbsolute);
                    // 두번째페이지
                    mediaView2.Source = new Uri(Directory.GetCurrentDirectory() + "\\Resources\\tutorial2.mp4", UriKind.RelativeOrAbsolute);
                    // 세번째페이지
                    mediaView3.Source = new Uri(Directory.GetCurrentDirectory() + "\\Resources\\tutorial3.mp4", UriKind.RelativeOrAbsolute);
                    // 네번째페이지
                    mediaView4.Source = new Uri(Directory.GetCurrentDirectory() + "\\Resources\\tutorial4.mp4", UriKind.RelativeOrAbsolute);

                    mediaView1.Play();
                    mediaView2.Play();
                    mediaView3.Play();
                    mediaView4.Play();
                };
            }

            // Highlights the first dot, because slide starts at 0.
            dotAnimation(slide);
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the main window and closes the tutorial; finishing on the last slide with next
            // takes the same path.
            mainWindow = new MainWindow();
            mainWindow.Show();
            Close();
        }

        /// <summary>
        /// Set when a slide animation starts and cleared in the storyboard's Completed handler.
        /// Clicks during that half second are ignored, so each step starts from a whole-slide
        /// margin.
        /// </summary>
        bool isAnimating = false;
        /// <summary>
        /// Index of the visible slide, kept between 0 and 4 by the button handlers.
        /// </summary>
        private int slide = 0;
        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            if(slide > 0 && !isAnimating)
            {
                slide--;
                isAnimating = true;
                dotAnimation(slide);
                
                // Slide 0 has nothing before it, so back is hidden. Stepping back from slide 4 to
                // slide 3 shows skip again.
                if(slide == 0)
                {
                    backButton.Visibility = Visibility.Hidden;
                }
                if (slide == 3)
                {
                    skipButton.Visibility = Visibility.Visible;
                }

                // A positive shift moves the grid right to reveal the previous slide. For example,
                // slide 2 at margin -2336 moves to slide 1 at -1168.
                int moveX = 1168;

                Storyboard storyboard = new Storyboard();

                ThicknessAnimation animation = new ThicknessAnimation();
                animation.BeginTime = TimeSpan.FromSeconds(0);
                animation.SetValue(Storyboard.TargetNameProperty, "videoGrid");
                Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.MarginProperty));
                // From reads the current margin, so every step is relative to where the grid
                // already sits.
                animation.From = videoGrid.Margin;
                animation.To = new Thickness(videoGrid.Margin.Left + moveX, 0, 0, 0);
                animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                storyboard.Children.Add(animation);
                storyboard.Completed += delegate (object s, EventArgs o)
                {
                    isAnimating = false;  
                };
                // Begin(this) resolves the target name "videoGrid" within this window.
                storyboard.Begin(this);
            } 
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            if(!isAnimating)
            {
                // Below the last slide, next advances one slide. On slide 4 it instead opens the
                // main window and closes the tutorial.
                if (slide < 4 )
                {
                    slide++;
                    isAnimating = true;
                    dotAnimation(slide);

                    if(backButton.Visibility != Visibility.Visible)
                    {
                        backButton.Visibility = Visibility.Visible;
                    }
                    // Skip is hidden on the last slide, where next already finishes the tutorial.
                    if (slide == 4)
                    {
                        skipButton.Visibility = Visibility.Hidden;
                    }

                    // A negative shift moves the grid left to reveal the next slide. For example,
                    // slide 0 at margin 0 moves to slide 1 at -1168.
                    int moveX = -1168;
                    Storyboard storyboard = new Storyboard();

                    ThicknessAnimation animation = new ThicknessAnimation();
                    animation.BeginTime = TimeSpan.FromSeconds(0);
                    animation.SetValue(Storyboard.TargetNameProperty, "videoGrid");
                    Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.MarginProperty));
                    animation.From = videoGrid.Margin;
                    animation.To = new Thickness(videoGrid.Margin.Left + moveX, 0, 0, 0);
                    animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
                    storyboard.Children.Add(animation);
                    storyboard.Completed += delegate (object s, EventArgs o)
                    {
                        isAnimating = false;
                    };
                    storyboard.Begin(this);
                }
                else
                {
                    mainWindow = new MainWindow();
                    mainWindow.Show();
                    Close();
                }
            }  
        }

        private void tutorial0_Ended(object sender, RoutedEventArgs e)
        {
            // Seeks to 100 ms and plays again, so the video loops. The other four Ended handlers
            // do the same for their own players.
            mediaView.Position = new TimeSpan(0, 0, 0, 0, 100);
            mediaView.Play();
        }

        private void tutorial1_Ended(object sender, RoutedEventArgs e)
        {
            mediaView1.Position = new TimeSpan(0, 0, 0, 0, 100);
            mediaView1.Play();
        }

        private void tutorial2_Ended(object sender, RoutedEventArgs e)
        {
            mediaView2.Position = new TimeSpan(0, 0, 0, 0, 100);
            mediaView2.Play();
        }

        private void tutorial3_Ended(object sender, RoutedEventArgs e)
        {
            mediaView3.Position = new TimeSpan(0, 0, 0, 0, 100);
            mediaView3.Play();
        }

        private void tutorial4_Ended(object sender, RoutedEventArgs e)
        {
            mediaView4.Position = new TimeSpan(0, 0, 0, 0, 100);
            mediaView4.Play();
        }

        /// <summary>
        /// Paints the dot for the given slide white and greys only its direct neighbours. This is
        /// enough because slide changes by exactly one per step. Values outside 0 to 4 change
        /// nothing.
        /// </summary>
        public void dotAnimation(int slide)
        {
            switch (slide)
            {
                case 0:
                    dot.Fill = new SolidColorBrush(Colors.White);
                    dot1.Fill = new SolidColorBrush(Colors.Gray);
                    break;
                case 1:
                    dot.Fill = new SolidColorBrush(Colors.Gray);
                    dot1.Fill = new SolidColorBrush(Colors.White);
                    dot2.Fill = new SolidColorBrush(Colors.Gray);
                    break;
                case 2:
                    dot1.Fill = new SolidColorBrush(Colors.Gray);
                    dot2.Fill = new SolidColorBrush(Colors.White);
                    dot3.Fill = new SolidColorBrush(Colors.Gray);
                    break;
                case 3:
                    dot2.Fill = new SolidColorBrush(Colors.Gray);
                    dot3.Fill = new SolidColorBrush(Colors.White);
                    dot4.Fill = new SolidColorBrush(Colors.Gray);
                    break;
                case 4:
                    dot3.Fill = new SolidColorBrush(Colors.Gray);
                    dot4.Fill = new SolidColorBrush(Colors.White);
                    break;
            }
        }

        /// <summary>
        /// Drags the window while the mouse button is held down on the grid.
        /// </summary>
        private void grid_MouseDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }
    }
}
