// Replacement for the CSCore package, which is not served here. It holds only what
// src/Capture/WaveformCapture.cs calls; the capture itself is handed on to NAudio.Wasapi.
namespace CSCore
{
    /// <summary>
    /// The format of a stream. The parameterless form is 44.1 kHz, 16 bits, which the loopback
    /// capture takes as its request; once initialized the capture reports what it really records.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat()
            : this(44100, 16)
        {
        }

        public WaveFormat(int sampleRate, int bitsPerSample)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
        }

        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }
    }
}
