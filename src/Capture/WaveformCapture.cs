/*
 * Records whatever the default output device is playing, via WASAPI loopback, and hands it out as
 * fixed-size blocks of interleaved stereo floats. On the capture thread, DataAvailable feeds
 * saveWaveform, which decodes 32-bit float or 16-bit PCM frames into a ConcurrentQueue and trims
 * it to maximumQueueSize. getFloatWaveform takes one block per call and sizes it from the capture
 * sample rate and MainWindow.userSetting.playMode. start must run before the other members, since
 * they read capture, and stop disposes it. When the Multimedia default device changes, capture
 * restarts on the UI thread and the pages are refreshed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BravaVex.MusicCycleDetection;
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using CSCore;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.CompilerServices;

namespace BravaVex.Capture
{
    public class WaveformCapture
    {
        public WasapiCapture capture;
        WaveFormat waveFormat;
        /// <summary>
        /// Scratch target for TryDequeue in getFloatWaveform; its value is never read between
        /// calls.
        /// </summary>
        float result;
        /// <summary>
        /// Holds samples as left then right of each frame; written by the capture thread and
        /// drained by getFloatWaveform, so it is shared across threads.
        /// </summary>
        ConcurrentQueue<float> sampleQueue;

        MMDeviceEnumerator _deviceEnumerator = null;
        MMDevice _outputDevice;
        public MMDevice outputDevice
        {
            get { return _outputDevice; }
            set { _outputDevice = value; RaisePropertyChanged("outputDevice"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int fftSize = 512;
        /// <summary>
        /// Counts floats, not frames: 6000 floats are 3000 stereo frames; getFloatWaveform resets
        /// it to six times blockSize.
        /// </summary>
        int maximumQueueSize = 1000 * 6;
        /// <summary>
        /// Frames one getFloatWaveform call advances by; 768 frames at 48000 Hz and 705.6 at 44100
        /// Hz both span 16 ms.
        /// </summary>
        int blockSize = 512;
        float exactBlockSize = 705.6f;
        private int capture_cnt;
        // 샘플 시간 계산
        int sample_cnt_sum;
        /// <summary>
        /// Floats consumed by getFloatWaveform since the last report, set against sample_cnt_sum.
        /// </summary>
        int used_sample_cnt_sum;
        int check_one_sec; // 계산 주기 체크
        
        public WaveformCapture()
        {
            waveFormat = new WaveFormat();

            // Queue 초기화
            sampleQueue = new ConcurrentQueue<float>();
            capture_cnt = 0;
            sample_cnt_sum = 0;
            used_sample_cnt_sum = 0;
            check_one_sec = 0;
            
            _deviceEnumerator = new MMDeviceEnumerator();
            _deviceEnumerator.DefaultDeviceChanged += OnDefaultDeviceChanged;
        }
        private void OnDefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
        {
            // Restarts only for the Multimedia role and only once start has created capture; the
            // work is queued on the dispatcher because it touches UI elements.
            if (e.Role == Role.Multimedia && capture != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {

                    // 쓰레드가 실행중일때 디바이스가 바뀌면 문제가 생기므로 종료후 모니터링한다.
                    stop();
                    // 쓰레드가 종료되고.

                    start();    // 쓰레드가 디바이스를 보고 새로 캡쳐하도록
                    
                    // Read after start so the pages show the device the new capture actually
                    // opened, before settings and sliders are re-applied.
                    outputDevice = capture.Device;
                    MainWindow.main.mainPage.outputDeviceTxt.Text = capture.Device.FriendlyName;
                    MainWindow.main.settingPage.outputDeviceTxt.Text = capture.Device.FriendlyName;

                    MainWindow.main.initUserSetting();

                    MainWindow.main.settingPage.initSlider();
                    MainWindow.main.appUiUpdate();
                }));
            }
        }
        ~WaveformCapture()
        {

        }

        /// <summary>
        /// Restores the playMode 0 / 44.1 kHz defaults, including the carried fraction in
        /// exactBlockSize.
        /// </summary>
        public void initQueue()
        {
            fftSize = 512;
            maximumQueueSize = 1000 * 6;
            blockSize = 512;
            exactBlockSize = 705.6f;
            sampleQueue.Clear();
        }

        public void start()
        {
            try
            {
                // initQueue runs before Initialize so block sizes start from the playMode 0 / 44.1
                // kHz defaults and the queue starts empty.
                capture = new WasapiLoopbackCapture(0, waveFormat, ThreadPriority.Highest);
                initQueue();
                capture.Initialize();

                // Queued to the dispatcher so the PropertyChanged raised by outputDevice fires on
                // the UI thread.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                    outputDevice = capture.Device;
                }));
                
                // Runs on the capture thread for each buffer; e.Offset and e.ByteCount are byte
                // positions within e.Data.
                capture.DataAvailable += (s, e) =>
                {
                    saveWaveform(e.Data, e.Offset, e.ByteCount);
                    capture_cnt++;
                };

                capture.Stopped += (s, e) =>
                {
                    // recording 스레드가 종료되고.
                };

                capture.Start();
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so callers get no signal that capture
                // did not start.
                Console.WriteLine(ex.ToString());
            }
        }

        public void stop()
        {
            Console.WriteLine("Stop Recording,,,");
            // Needs a prior start, since capture is dereferenced; the disposed object is not
            // reused, because start builds a new one.
            capture.Stop();
            sampleQueue.Clear();
            dispose();
        }

        private void dispose()
        {
            capture.Dispose();
        }

        /// <summary>
        /// Appends one buffer as two floats per frame in the device's bit depth; any other depth
        /// adds nothing but still trims the queue.
        /// </summary>
        private void saveWaveform(byte[] byteWaveform, int offset, int byteCount)
        {
            int bitsPerSample = capture.WaveFormat.BitsPerSample;

            try
            {
                // 큐에 쌓기
                if (bitsPerSample == 32)
                {
                    // A buffer shorter than offset plus byteCount is skipped entirely rather than
                    // read past its end.
                    if (byteWaveform.Length < byteCount + offset)
                        return;

                    int prev_queueSize = sampleQueue.Count();

                    // Steps one 8-byte stereo frame at a time and stops before a partial frame:
                    // offset 0 and byteCount 20 read frames at 0 and 8, four floats, leaving the
                    // last 4 bytes unread.
                    for (int i = offset; i <= byteCount + offset - sizeof(float) * 2; i += sizeof(float) * 2)
                    {
                        sampleQueue.Enqueue(BitConverter.ToSingle(byteWaveform, i));
                        sampleQueue.Enqueue(BitConverter.ToSingle(byteWaveform, i + sizeof(float)));
                    }

                    // Measured as the change in queue length, for the roughly one-second report in
                    // getFloatWaveform.
                    sample_cnt_sum += (sampleQueue.Count() - prev_queueSize);
                }
                else if (bitsPerSample == 16)
                {
                    if (byteWaveform.Length < byteCount + offset)
                        return;

                    int prev_queueSize = sampleQueue.Count();
                    for (int i = offset; i <= byteCount + offset - sizeof(short) * 2; i += sizeof(short) * 2)
                    {
                        sampleQueue.Enqueue(To16BitFloat(byteWaveform[i], byteWaveform[i + 1]));
                        sampleQueue.Enqueue(To16BitFloat(byteWaveform[i + 2], byteWaveform[i + 3]));
                    }

                    sample_cnt_sum += (sampleQueue.Count() - prev_queueSize);
                }

                // Dequeuing from the front discards the oldest samples, so a slow reader gets
                // recent audio: with a cap of 4608 and 5000 queued, 392 are dropped.
                if (sampleQueue.Count > maximumQueueSize)
                {
                    // Over Queue Size -> 너무 큰 용량 방지
                    int excess = sampleQueue.Count - maximumQueueSize;
                    for (int i = 0; i < excess; i++)
                    {
                        sampleQueue.TryDequeue(out _);
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error.ToString() + "\n" + "  queue size " + sampleQueue.Count().ToString() + "  offset " + offset.ToString() + "  byteCount " + byteCount.ToString());
                Console.WriteLine(" \n\n ");
            }
        }

        /// <summary>
        /// Returns fftSize*2 interleaved floats, or null when the queue is empty, the sample rate
        /// is neither 48000 nor 44100, or fewer than fftSize*2 floats are queued.
        /// </summary>
        public float[] getFloatWaveform()
        {
            if (sampleQueue.Count == 0)
                return null;

            check_one_sec+=1;
            int calc_cnt;
            // 62 × 16 ms and 33 × 30 ms are each about 0.99 s, matching the block durations of the
            // two modes.
            if (MainWindow.userSetting.playMode == 0)
            {
                calc_cnt = 62;
            }
            else
            {
                calc_cnt = 33;
            }
            
            // Bounds the counter once it has passed calc_cnt, e.g. playMode switching from 0 to 1
            // at count 40: it climbs to 101, wraps to 0, then meets 33.
            if (check_one_sec > 100)
            {
                check_one_sec = 0;
            }

            if (check_one_sec == calc_cnt)
            { 
                if (CycleDetection.LOG_MODE == 6)
                {
                    Console.WriteLine($"대략 1초동안 저장한 샘플 수 : {sample_cnt_sum} , 가져온 샘플 수 : {used_sample_cnt_sum}, 큐 사이즈 : {sampleQueue.Count()}");
                }
                check_one_sec = 0;  
                sample_cnt_sum = 0;
                used_sample_cnt_sum = 0;
            }
            int sampleRate = capture.WaveFormat.SampleRate;
            if (MainWindow.userSetting.playMode == 0)
            {
                fftSize = 512;
                if (sampleRate == 48000)
                {
                    blockSize = 768;
                }
                else if (sampleRate == 44100)
                {
                    // Whole frames for this call; the fraction carried in exactBlockSize keeps the
                    // long-run average at 705.6.
                    blockSize = (int)exactBlockSize;
                    // Trace: 705.6 gives 705 and leaves 706.2, which gives 706 and leaves 705.8,
                    // then 705 again.
                    exactBlockSize = exactBlockSize - (int)exactBlockSize + 705.6f;
                }
                else
                {
                    Console.WriteLine($"ERROR / sampleRate is : {sampleRate}");
                    return null;
                }
                // Six blocks of floats is three blocks of stereo frames, e.g. 4608 floats at 48000
                // Hz.
                maximumQueueSize = blockSize * 6;
            }
            else // move mode
            {             
                // Move mode steps 30 ms with 1024-frame windows: 1440 / 48000 and 1323 / 44100
                // both equal 0.03 s.
                fftSize = 1024;
                if (sampleRate == 48000)
                {
                    blockSize = 1440;
                }
                else if (sampleRate == 44100)
                {
                    blockSize = 1323;
                }
                else
                {
                    Console.WriteLine($"ERROR / sampleRate is : {sampleRate}");
                    return null;
                }
                maximumQueueSize = blockSize * 6;
            }

            float[] outWaveform = new float[fftSize * 2];

            // Nothing is dequeued without a full window, so a short queue keeps its samples for
            // the next call.
            if (sampleQueue.Count < fftSize * 2)
                return null;

            // With less than one block queued, the window is taken directly and no frames are
            // skipped.
            if (sampleQueue.Count < blockSize * 2)
            {
                for (int i = 0; i < fftSize * 2; i++)
                {
                    if (sampleQueue.TryDequeue(out result))
                    {
                        outWaveform[i] = result;
                    }
                }
                used_sample_cnt_sum += fftSize * 2;
            }
            else
            {
                // Skips blockSize - fftSize frames so each call advances a full block but analyses
                // fftSize frames: at 48000 Hz in playMode 0 it drops 512 floats, takes 1024 and
                // counts 1536 as used.
                for (int i = 0; i < blockSize - fftSize; i++)
                {
                    sampleQueue.TryDequeue(out result);
                    sampleQueue.TryDequeue(out result);
                }
                for (int i = 0; i < fftSize * 2; i++)
                {
                    if (sampleQueue.TryDequeue(out result))
                    {
                        outWaveform[i] = result;
                    }
                }
                used_sample_cnt_sum += blockSize * 2;
            }
            
            return outWaveform;
        }

        public int getCount()
        {
            return capture_cnt;
        }
        public int getFftSize()
        {
            return fftSize;
        }
        /// <summary>
        /// Here offset counts samples, not bytes: offset 2 on 32-bit data starts at byte 8; other
        /// bit depths return null.
        /// </summary>
        public float[] ConvertByteToFloat(byte[] array, int offset, int byteCount)
        {
            int bitsPerSample = capture.WaveFormat.BitsPerSample; 

            float[] floatArr = null;

            if (bitsPerSample == 32)
            {
                floatArr = new float[byteCount / 4];
                for (int i = 0; i < floatArr.Length; i++)
                {
                    floatArr[i] = BitConverter.ToSingle(array, (i + offset) * 4);
                }
            }
            else if (bitsPerSample == 16)
            {
                floatArr = new float[byteCount / 2];
                for (int i = 0; i < floatArr.Length; i++)
                {
                    floatArr[i] = To16BitFloat(array[(i + offset) * 2], array[(i + offset) * 2 + 1]);
                }
            }

            return floatArr;
        }

        /// <summary>
        /// Keeps even indices, the first channel of each stereo frame, one per line.
        /// </summary>
        public string ToReadableFloatArray(float[] floats)
        {
            string readableString = "";
            for (int i = 0; i < floats.Length; i++)
            {
                if (i%2 == 0)
                    readableString += floats[i].ToString() + "\n";
            }

            return readableString;
        }

        /// <summary>
        /// Keeps bytes whose absolute index mod 8 is below 4, the first sample of each 32-bit
        /// stereo frame, counted from the array start rather than from offset.
        /// </summary>
        public string ToReadableByteArray(byte[] bytes, int offset, int byteCount)
        {
            string readableString = "";
            for (int i = offset; i < offset + byteCount; i++)
            {
                if(i%8<4)
                    readableString += bytes[i].ToString() + "\n";
            }
            return readableString;
        }
        /// <summary>
        /// Reads a signed 16-bit sample in the machine's byte order and divides by 32768, so -32768
        /// maps to -1 and 32767 to about 0.99997.
        /// </summary>
        private float To16BitFloat(byte b0, byte b1)
        {
            float floatVal = BitConverter.ToInt16(new byte[] { b0, b1 }, 0) / 32768.0f;
            if (floatVal > 1) { floatVal = 1; }
            if (floatVal < -1) { floatVal = -1; }
            return floatVal;
        }
    }
}
