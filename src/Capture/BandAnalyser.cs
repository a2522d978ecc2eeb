using System;
using System.Numerics;

namespace BravaVex.Capture
{
    /// <summary>
    /// Turns each interleaved stereo block from WaveformCapture into one row of 12 band powers per
    /// channel, and shifts the rows into the delay buffers that the modes read at the latency.
    /// </summary>
    public class BandAnalyser
    {
        public const int numberOfBand = 12;
        public const int numberOfDelay = 73;

        /// <summary>
        /// Lower edge of each band in Hz; the last band reaches the Nyquist frequency. Band 0 is
        /// the bass, bands 0 and 1 the low band, and bands 8 to 11 the high band of the modes.
        /// </summary>
        static readonly double[] bandStartHz = new double[numberOfBand] { 0, 250, 500, 517, 533, 550, 567, 583, 600, 1200, 2500, 5000 };

        /// <summary>
        /// Row 0 is the newest block and row n is n ticks old.
        /// </summary>
        public float[,] delayedCombinedFFTOutData_L = new float[numberOfDelay, numberOfBand];
        public float[,] delayedCombinedFFTOutData_R = new float[numberOfDelay, numberOfBand];

        /// <summary>
        /// waveform holds fftSize frames of left and right samples, and fftSize is a power of two.
        /// </summary>
        public void addBlock(float[] waveform, int sampleRate)
        {
            shiftIn(delayedCombinedFFTOutData_L, combinedBandPower(waveform, 0, sampleRate));
            shiftIn(delayedCombinedFFTOutData_R, combinedBandPower(waveform, 1, sampleRate));
        }

        /// <summary>
        /// Hann window and FFT of one channel; each bin's unnormalised power |X|² is added to the
        /// band that holds its frequency. Bin 0, the DC offset, is left out.
        /// </summary>
        static float[] combinedBandPower(float[] waveform, int channel, int sampleRate)
        {
            double[] samples = new double[waveform.Length / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = waveform[i * 2 + channel];
            }
            new FftSharp.Windows.Hanning().ApplyInPlace(samples);
            Complex[] spectrum = FftSharp.FFT.ForwardReal(samples);

            float[] bands = new float[numberOfBand];
            double binHz = (double)sampleRate / samples.Length;
            int band = 0;
            for (int bin = 1; bin < spectrum.Length; bin++)
            {
                double hz = bin * binHz;
                while (band < numberOfBand - 1 && hz >= bandStartHz[band + 1])
                    band++;
                bands[band] += (float)(spectrum[bin].Real * spectrum[bin].Real + spectrum[bin].Imaginary * spectrum[bin].Imaginary);
            }
            return bands;
        }

        static void shiftIn(float[,] buffer, float[] row)
        {
            Array.Copy(buffer, 0, buffer, numberOfBand, (numberOfDelay - 1) * numberOfBand);
            for (int band = 0; band < numberOfBand; band++)
            {
                buffer[0, band] = row[band];
            }
        }
    }
}
