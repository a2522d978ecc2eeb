using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace BravaVex.Pages
{
    /// <summary>
    /// The two powers, the latency and its test, and the sensitivity reset. SettingWindow hosts
    /// the one instance that MainWindow makes.
    /// </summary>
    public partial class SettingPage : UserControl
    {
        /// <summary>
        /// False while initSlider moves the sliders, so that only the user's changes are saved.
        /// </summary>
        private bool slidersReady = false;

        private SoundPlayer player;
        private bool latencyTestOn = false;
        private int savedPlayMode;

        public SettingPage()
        {
            InitializeComponent();
            initSlider();
        }

        public void initSlider()
        {
            slidersReady = false;
            mainPowerSlider.Value = MainWindow.userSetting.mainPower;
            subPowerSlider.Value = MainWindow.userSetting.subPower;
            latencySlider.Value = MainWindow.userSetting.latency;
            latencyTxt.Text = MainWindow.userSetting.latency.ToString();
            slidersReady = true;
        }

        private void mainPowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!slidersReady)
                return;
            MainWindow.userSetting.mainPower = (int)mainPowerSlider.Value;
            MainWindow.saveUserSetting();
        }

        private void subPowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!slidersReady)
                return;
            MainWindow.userSetting.subPower = (int)subPowerSlider.Value;
            MainWindow.saveUserSetting();
        }

        /// <summary>
        /// The latency in ticks is the row of the delay buffers that the modes read.
        /// </summary>
        private void latencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!slidersReady)
                return;
            MainWindow.userSetting.latency = (int)latencySlider.Value;
            latencyTxt.Text = MainWindow.userSetting.latency.ToString();
            MainWindow.saveUserSetting();
        }

        /// <summary>
        /// Starts the latency test: music mode runs over a looped click track, and each beat it
        /// detects flashes beatIndicator. The clicks are spaced unevenly, so that no cycle locks
        /// and every click is a detected beat.
        /// </summary>
        private void latencyExpander_Expanded(object sender, RoutedEventArgs e)
        {
            savedPlayMode = MainWindow.userSetting.playMode;
            latencyTestOn = true;
            MainWindow.userSetting.playMode = 0;
            MainWindow.main.musicMode.initMusicMode();

            player = new SoundPlayer(Application.GetResourceStream(new Uri("pack://application:,,,/BravaVex;component/Resources/latency_click.wav")).Stream);
            player.PlayLooping();
        }

        private void latencyExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            stopPlayer();
            Restore_PlayMode();
        }

        public void stopPlayer()
        {
            player?.Stop();
        }

        /// <summary>
        /// Puts back the playMode from before the latency test; does nothing when no test runs.
        /// </summary>
        public void Restore_PlayMode()
        {
            if (!latencyTestOn)
                return;
            latencyTestOn = false;
            MainWindow.userSetting.playMode = savedPlayMode;
            MainWindow.main.initPlayMode();
            MainWindow.saveUserSetting();
        }

        private void resetSensitivityBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.main.movieMode.resetMovieModeVibrationSensitivy();
            MainWindow.main.gameMode.resetGameModeVibrationSensitivy();
        }
    }
}
