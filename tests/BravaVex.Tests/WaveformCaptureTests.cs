/*
 * Checks that WaveformCapture's private saveWaveform turns one raw stereo buffer into queued float
 * samples, for both 32-bit float and 16-bit integer data. The private field and method are reached
 * through reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BravaVex.Capture;
using CSCore;
using CSCore.SoundIn;
using Xunit;

namespace BravaVex.Tests
{
    public class WaveformCaptureTests
    {
        /// <summary>
        /// The constructor opens the Windows device enumerator, so the capture is made without it;
        /// its queue and the format reported by the capture are set as start() leaves them.
        /// </summary>
        private static float[] queuedAfterOneBuffer(int bitsPerSample, byte[] buffer)
        {
            // GetUninitializedObject runs no constructor and no field initializers, so the sample
            // queue has to be set by hand.
            WaveformCapture waveformCapture = (WaveformCapture)RuntimeHelpers.GetUninitializedObject(typeof(WaveformCapture));
            ConcurrentQueue<float> sampleQueue = new ConcurrentQueue<float>();
            typeof(WaveformCapture).GetField("sampleQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(waveformCapture, sampleQueue);
            waveformCapture.initQueue();
            // Initialize is never called, so the capture's WaveFormat stays the requested 48000 Hz
            // at bitsPerSample, and that is the format saveWaveform reads.
            waveformCapture.capture = new WasapiLoopbackCapture(0, new WaveFormat(48000, bitsPerSample), ThreadPriority.Highest);

            typeof(WaveformCapture).GetMethod("saveWaveform", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(waveformCapture, new object[] { buffer, 0, buffer.Length });
            return sampleQueue.ToArray();
        }

        [Fact]
        public void SaveWaveform_QueuesEveryStereoFrameOfA32BitBuffer()
        {
            float[] samples = { 0.1f, -0.1f, 0.2f, -0.2f, 0.3f, -0.3f, 0.4f, -0.4f };
            byte[] buffer = samples.SelectMany(BitConverter.GetBytes).ToArray();

            // 32-bit samples reach the queue unchanged and in interleaved order.
            Assert.Equal(samples, queuedAfterOneBuffer(32, buffer));
        }

        [Fact]
        public void SaveWaveform_QueuesEveryStereoFrameOfA16BitBuffer()
        {
            short[] samples = { 16384, -16384, 8192, -8192, -32768, 0 };
            byte[] buffer = samples.SelectMany(BitConverter.GetBytes).ToArray();

            // Each 16-bit sample is scaled by 1/32768, so 16384 becomes 0.5 and -32768 becomes -1.
            Assert.Equal(new float[] { 0.5f, -0.5f, 0.25f, -0.25f, -1f, 0f }, queuedAfterOneBuffer(16, buffer));
        }
    }
}
