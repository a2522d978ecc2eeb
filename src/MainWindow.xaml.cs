using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using BravaVex.Bluetooth;
using BravaVex.Capture;
using BravaVex.GameModeClass;
using BravaVex.MovieModeClass;
using BravaVex.MusicModeClass;
using BravaVex.Pages;
using BravaVex.Settings;
using BravaVex.Windows;

namespace BravaVex
{
    /// <summary>
    /// The hub: it starts the capture, reads the settings for the output device, and runs the main
    /// loop that turns each captured block into band rows and hands them to the mode in playMode.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow main;
        public static UserSetting userSetting;
        public static int timerCnt;

        private static readonly string settingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravaVex", "UserSetting.xml");
        /// <summary>
        /// The output device whose latency entry is read and saved.
        /// </summary>
        private static string speaker;
        private static readonly object settingLock = new object();

        public MainPage mainPage;
        public SettingPage settingPage;
        public bool settingWindowOn = false;
        private SettingWindow settingWindow;

        private WaveformCapture capture;
        private BandAnalyser bandAnalyser = new BandAnalyser();
        internal BluetoothLE ble;
        internal MusicMode musicMode;
        internal MovieMode movieMode;
        internal GameMode gameMode;

        private volatile bool loopRunning;

        [DllImport("winmm.dll")]
        private static extern uint timeBeginPeriod(uint period);

        [DllImport("winmm.dll")]
        private static extern uint timeEndPeriod(uint period);

        public MainWindow()
        {
            InitializeComponent();
            main = this;
            Application.Current.MainWindow = this;

            capture = new WaveformCapture();
            capture.start();
            initUserSetting();

            settingPage = new SettingPage();
            settingWindow = new SettingWindow(settingPage);
            mainPage = new MainPage();
            mainPageGrid.Children.Add(mainPage);
            mainPage.outputDeviceTxt.Text = speaker;
            settingPage.outputDeviceTxt.Text = speaker;

            ble = new BluetoothLE();
            ble.statusChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() => mainPage.statusTxt.Text = e.myEventData));
            musicMode = new MusicMode(ble);
            movieMode = new MovieMode(ble);
            gameMode = new GameMode(ble);
            initBluetooth();

            // Not the UI thread: MusicMode reaches the UI through the dispatcher.
            loopRunning = true;
            Thread loopThread = new Thread(mainLoop);
            loopThread.IsBackground = true;
            loopThread.Start();
        }

        /// <summary>
        /// Reads the settings for the capture's output device, creating the file on first start.
        /// </summary>
        public void initUserSetting()
        {
            speaker = capture.capture?.Device?.FriendlyName ?? "Unknown";
            if (!File.Exists(settingPath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingPath));
                UserSetting.CreateXml(settingPath, speaker);
            }
            userSetting = UserSetting.Read(settingPath, speaker);
        }

        /// <summary>
        /// The loop and the UI both save, so writes to the file take turns.
        /// </summary>
        public static void saveUserSetting()
        {
            lock (settingLock)
            {
                userSetting.Save(settingPath, speaker, userSetting);
            }
        }

        /// <summary>
        /// Inits the mode in playMode, after it is chosen or restored.
        /// </summary>
        public void initPlayMode()
        {
            switch (userSetting.playMode)
            {
                case 0:
                    musicMode.initMusicMode();
                    break;
                case 1:
                    movieMode.initMovieMode();
                    break;
                case 2:
                    gameMode.initGameMode();
                    break;
            }
        }

        public void appUiUpdate()
        {
            mainPage.outputDeviceTxt.Text = speaker;
            mainPage.init();
        }

        private async void initBluetooth()
        {
            if (!await Util.Util.GetBluetoothIsSupportedAsync())
                mainPage.statusTxt.Text = "Bluetooth is not supported on this PC";
            else if (!await Util.Util.GetBluetoothIsEnabledAsync())
                mainPage.statusTxt.Text = "Bluetooth is off";
            else
                ble.startScan();
        }

        /// <summary>
        /// Ticks at WaveformCapture's block times, 16 ms in music mode and 30 ms otherwise. A late
        /// tick starts the count again rather than running the missed ones at once.
        /// </summary>
        private void mainLoop()
        {
            timeBeginPeriod(1);
            Stopwatch stopwatch = Stopwatch.StartNew();
            long nextTick = 0;
            while (loopRunning)
            {
                nextTick += (userSetting.playMode == 0) ? 16 : 30;
                long wait = nextTick - stopwatch.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
                else
                    nextTick = stopwatch.ElapsedMilliseconds;

                runTick();
            }
            timeEndPeriod(1);
        }

        private void runTick()
        {
            float[] waveform = capture.getFloatWaveform();
            if (waveform == null)
                return;

            bandAnalyser.addBlock(waveform, capture.capture.WaveFormat.SampleRate);
            timerCnt++;

            // BluetoothLE changes devices only under this lock, so a mode's send loop sees it whole.
            lock (ble.devices)
            {
                switch (userSetting.playMode)
                {
                    case 0:
                        musicMode.runMusicMode(userSetting.latency, bandAnalyser.delayedCombinedFFTOutData_L, bandAnalyser.delayedCombinedFFTOutData_R);
                        break;
                    case 1:
                        movieMode.runMovieMode(userSetting.latency, bandAnalyser.delayedCombinedFFTOutData_L, bandAnalyser.delayedCombinedFFTOutData_R);
                        break;
                    case 2:
                        gameMode.runGameMode(userSetting.latency, bandAnalyser.delayedCombinedFFTOutData_L, bandAnalyser.delayedCombinedFFTOutData_R);
                        break;
                }
            }
        }

        /// <summary>
        /// Flashes the beat indicator beside the latency slider, while the settings are shown.
        /// </summary>
        public void latencyAnimationStart()
        {
            if (!settingWindowOn)
                return;

            DoubleAnimation flash = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(300)));
            settingPage.beatIndicator.BeginAnimation(UIElement.OpacityProperty, flash);
        }

        private void settingBtn_Click(object sender, RoutedEventArgs e)
        {
            settingWindowOn = true;
            settingPage.initSlider();
            settingWindow.Show();
            settingWindow.Activate();
        }

        private void grid_MouseDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void appCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void mainWindow_Closed(object sender, EventArgs e)
        {
            loopRunning = false;
            ble.stopScan();
            capture.stop();
            Application.Current.Shutdown();
        }
    }
}
