/*
 * Hosts the beat and rhythm sub-pages in musicModeGrid and switches between them with two buttons.
 * musicMode records which sub-page is shown and starts at BeatMode (0). Each switch also moves
 * musicModeBar under the chosen button and grows it in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BravaVex.Pages
{
    /// <summary>
    /// MusicPage.xaml 的交互逻辑
    /// </summary>
    public partial class MusicPage : UserControl
    {
        /// <summary>
        /// Both sub-pages are built once and kept in these fields, so switching re-adds the same
        /// instances instead of creating new ones.
        /// </summary>
        MusicBeatPage musicBeatPage;
        UserControl musicRhythmPage;

        private const int BeatMode = 0;
        private const int RhythmMode = 1;

        private int musicMode;

        public MusicPage()
        {
            musicBeatPage = new MusicBeatPage();
            musicRhythmPage = new MusicRhythmPage();

            this.InitializeComponent();
            // init must follow InitializeComponent, which creates musicModeGrid.
            init();
        }

        public void init()
        {
            // Clear comes before Add because a WPF element can have only one parent, and adding a
            // page that is still a child of the grid would throw.
            musicModeGrid.Children.Clear();
            musicModeGrid.Children.Add(musicBeatPage);
            // Repaints the beat page from the current settings, which may have changed since it
            // was constructed.
            musicBeatPage.init();
        }

        private void beatButton_Click(object sender, RoutedEventArgs e)
        {
            if (musicMode == RhythmMode)
            {
                musicMode = BeatMode;
                musicModeGrid.Children.Clear();
                musicModeGrid.Children.Add(musicBeatPage);

                // The animation grows the bar from 0 to its full width of 130. The target is not
                // read from Width, which gives the animated width while an animation runs.
                DoubleAnimation daVariable = new DoubleAnimation();
                daVariable.From = 0;
                daVariable.To = 130;
                daVariable.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                // Margin places the bar: a right margin of 150 puts it under the beat button, and
                // the rhythm handler uses a left margin of 150 instead.
                musicModeBar.Margin = new Thickness(0, 0, 150, 0);
                musicModeBar.Width = 130;
                musicModeBar.BeginAnimation(Grid.WidthProperty, daVariable);
            }
        }

        private void rhythmButton_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as beatButton_Click, with the rhythm page shown and the bar shifted to
            // the other side.
            if (musicMode == BeatMode)
            {
                musicMode = RhythmMode;
                musicModeGrid.Children.Clear();
                musicModeGrid.Children.Add(musicRhythmPage);

                DoubleAnimation daVariable = new DoubleAnimation();
                daVariable.From = 0;
                daVariable.To = 130;
                daVariable.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                musicModeBar.Margin = new Thickness(150, 0, 0, 0);
                musicModeBar.Width = 130;
                musicModeBar.BeginAnimation(Grid.WidthProperty, daVariable);
            }
        }

    }
}
