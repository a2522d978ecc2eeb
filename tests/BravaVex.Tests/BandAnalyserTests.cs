/*
 * Feeds BandAnalyser interleaved stereo blocks at 48 kHz and checks its delayed per-band outputs.
 * A sine's energy must peak in the expected band of row 0. Left-channel sound must leave every
 * right band at zero. Each later block must push an earlier row one row further down.
 */
using System;
using BravaVex.Capture;
using Xunit;

namespace BravaVex.Tests
{
    public class BandAnalyserTests
    {
        private const int sampleRate = 48000;

        /// <summary>
        /// One interleaved block of fftSize frames: a sine of hz on the left, silence on the right.
        /// </summary>
        private static float[] leftSine(double hz, int fftSize)
        {
            // Twice fftSize because left and right samples interleave; the odd indices stay 0 and
            // form the silent right channel, so 512 frames make 1024 floats, the size the silent
            // blocks below use.
            float[] block = new float[fftSize * 2];
            for (int i = 0; i < fftSize; i++)
            {
                // At 48000 Hz a 100 Hz sine repeats every 480 samples, so a 512-frame block holds
                // just over one cycle.
                block[i * 2] = (float)(0.5 * Math.Sin(2 * Math.PI * hz * i / sampleRate));
            }
            return block;
        }

        private static int loudestBand(float[,] buffer, int row)
        {
            // Strict comparison keeps the lowest band on ties, so an all-zero row reports band 0.
            int loudest = 0;
            for (int band = 1; band < BandAnalyser.numberOfBand; band++)
            {
                if (buffer[row, band] > buffer[row, loudest])
                    loudest = band;
            }
            return loudest;
        }

        [Theory]
        [InlineData(100.0, 512, 0)]
        [InlineData(3000.0, 1024, 10)]
        public void ASineLandsInItsBand(double hz, int fftSize, int band)
        {
            BandAnalyser analyser = new BandAnalyser();

            analyser.addBlock(leftSine(hz, fftSize), sampleRate);

            Assert.Equal(band, loudestBand(analyser.delayedCombinedFFTOutData_L, 0));
            // The level threshold shows the band holds real energy, not merely the largest of
            // near-zero values.
            Assert.True(analyser.delayedCombinedFFTOutData_L[0, band] > 1000f);
        }

        [Fact]
        public void LeftAndRightStayApart()
        {
            BandAnalyser analyser = new BandAnalyser();

            analyser.addBlock(leftSine(100.0, 512), sampleRate);

            for (int band = 0; band < BandAnalyser.numberOfBand; band++)
            {
                Assert.Equal(0f, analyser.delayedCombinedFFTOutData_R[0, band]);
            }
        }

        [Fact]
        public void ARowMovesOneRowDownPerBlock()
        {
            BandAnalyser analyser = new BandAnalyser();
            analyser.addBlock(leftSine(100.0, 512), sampleRate);
            float level = analyser.delayedCombinedFFTOutData_L[0, 0];

            analyser.addBlock(new float[1024], sampleRate);
            analyser.addBlock(new float[1024], sampleRate);

            // Two silent blocks later the first block's level has reached row 2, and rows 0 and 1
            // hold the silent blocks' zeros.
            Assert.Equal(0f, analyser.delayedCombinedFFTOutData_L[0, 0]);
            Assert.Equal(0f, analyser.delayedCombinedFFTOutData_L[1, 0]);
            Assert.Equal(level, analyser.delayedCombinedFFTOutData_L[2, 0]);
        }
    }
}
