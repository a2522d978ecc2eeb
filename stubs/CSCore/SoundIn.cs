// Replacement for the CSCore package, which is not served here: WASAPI loopback capture of the
// default output device, handed on to NAudio's WasapiLoopbackCapture.
using System;
using System.Threading;
using CSCore.CoreAudioAPI;

namespace CSCore.SoundIn
{
    public class DataAvailableEventArgs : EventArgs
    {
        public DataAvailableEventArgs(byte[] data, int offset, int byteCount)
        {
            Data = data;
            Offset = offset;
            ByteCount = byteCount;
        }

        public byte[] Data { get; private set; }
        public int Offset { get; private set; }
        public int ByteCount { get; private set; }
    }

    public class RecordingStoppedEventArgs : EventArgs
    {
        public RecordingStoppedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// A capture that is set up by Initialize, runs between Start and Stop, and raises
    /// DataAvailable on its own thread. Before Initialize, WaveFormat is the requested format.
    /// </summary>
    public abstract class WasapiCapture : IDisposable
    {
        private NAudio.CoreAudioApi.WasapiCapture capture;

        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<RecordingStoppedEventArgs> Stopped;

        protected WasapiCapture(WaveFormat waveFormat)
        {
            WaveFormat = waveFormat;
        }

        public MMDevice Device { get; private set; }
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// Opens the device that this capture records from, and the NAudio capture over it.
        /// </summary>
        protected abstract NAudio.CoreAudioApi.WasapiCapture open(out NAudio.CoreAudioApi.MMDevice device);

        public void Initialize()
        {
            NAudio.CoreAudioApi.MMDevice device;
            capture = open(out device);
            Device = new MMDevice(device);
            // Shared-mode WASAPI records in the device's mix format, whatever was requested.
            WaveFormat = new WaveFormat(capture.WaveFormat.SampleRate, capture.WaveFormat.BitsPerSample);

            capture.DataAvailable += (s, e) => DataAvailable?.Invoke(this, new DataAvailableEventArgs(e.Buffer, 0, e.BytesRecorded));
            capture.RecordingStopped += (s, e) => Stopped?.Invoke(this, new RecordingStoppedEventArgs(e.Exception));
        }

        public void Start()
        {
            capture.StartRecording();
        }

        public void Stop()
        {
            capture?.StopRecording();
        }

        /// <summary>
        /// Waits for the capture thread to end.
        /// </summary>
        public void Dispose()
        {
            capture?.Dispose();
            capture = null;
        }
    }

    /// <summary>
    /// Records what the default output device plays. NAudio picks its own buffer length and thread
    /// priority, so latency and priority are taken only as requests.
    /// </summary>
    public class WasapiLoopbackCapture : WasapiCapture
    {
        public WasapiLoopbackCapture(int latency, WaveFormat defaultFormat, ThreadPriority captureThreadPriority)
            : base(defaultFormat)
        {
        }

        protected override NAudio.CoreAudioApi.WasapiCapture open(out NAudio.CoreAudioApi.MMDevice device)
        {
            device = NAudio.Wave.WasapiLoopbackCapture.GetDefaultLoopbackCaptureDevice();
            return new NAudio.Wave.WasapiLoopbackCapture(device);
        }
    }
}
