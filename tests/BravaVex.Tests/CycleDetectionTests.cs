/*
 * Drives CycleDetection one frame at a time with synthetic pulse trains, giving each frame its
 * level and then running the detector. A pulse every 30 frames must reach lock state 2 with a
 * cycle near 30. Beats and counter wraps must fall on pulse frames. A weaker pulse halfway must
 * mark slot 8 of the 16-slot pattern. Silence must drop the lock once the error threshold's count
 * of empty cycles has passed.
 */
using System.Collections.Generic;
using BravaVex.MusicCycleDetection;
using Xunit;

namespace BravaVex.Tests
{
    public class CycleDetectionTests
    {
        /// <summary>
        /// A two-frame pulse of 100 every period frames, from frame 0, with an optional pulse of
        /// halfLevel halfway through each period.
        /// </summary>
        private static float pulseTrain(int frame, int period, float halfLevel)
        {
            // With period 30, frames 0 and 1 of each period give 100, and phases 15 and 16 give
            // halfLevel, so a halfLevel of 0 leaves only the main pulses.
            int phase = frame % period;
            if (phase < 2)
                return 100f;
            if (phase - period / 2 >= 0 && phase - period / 2 < 2)
                return halfLevel;
            return 0f;
        }

        /// <summary>
        /// The input must be given before the detector runs for that frame; a true result is
        /// counted as a beat.
        /// </summary>
        private static bool step(CycleDetection detection, float level)
        {
            detection.getInputSignal(level);
            return detection.runCycleDetection(false);
        }

        [Fact]
        public void APulseTrainLocksItsCycleAndWrapsOnThePulses()
        {
            CycleDetection detection = new CycleDetection(1);
            List<int> beats = new List<int>();
            List<int> wraps = new List<int>();
            float previousCount = 0;

            for (int frame = 0; frame < 600; frame++)
            {
                if (step(detection, pulseTrain(frame, 30, 0f)))
                    beats.Add(frame);
                float cycle = detection.detected_beat_cycle;
                // A wrap is seen when the counter was above 90% of the cycle on the last frame and
                // is below 10% now; with a cycle of 30 that means it went from above 27 to below
                // 3.
                if (detection.beatCycleLock == 2 && previousCount > cycle * 0.9f && detection.cycle_cnt < cycle * 0.1f)
                    wraps.Add(frame);
                previousCount = detection.cycle_cnt;
            }

            Assert.Equal(2, detection.beatCycleLock);
            Assert.InRange(detection.detected_beat_cycle, 29f, 31f);
            // 600 frames at a period of 30 hold 20 pulses, and each must give exactly one beat, on
            // its first frame.
            Assert.Equal(20, beats.Count);
            Assert.All(beats, frame => Assert.Equal(0, frame % 30));
            Assert.True(wraps.Count >= 15);
            Assert.All(wraps, frame => Assert.Equal(0, frame % 30));
            Assert.Equal(0, detection.beat_cycle_error_cnt);
            Assert.True(detection.beat_cycle_sum_cnt >= 15);
        }

        [Fact]
        public void ASmallerPulseHalfwaySetsPosition8()
        {
            CycleDetection detection = new CycleDetection(2);
            bool changed = false;

            for (int frame = 0; frame < 600; frame++)
            {
                step(detection, pulseTrain(frame, 30, 50f));
                if (detection.inter_cycle_beat_change == 1)
                {
                    changed = true;
                    // Cleared here so that the flag only needs to be raised at least once for
                    // changed to hold.
                    detection.inter_cycle_beat_change = 0;
                }
            }

            Assert.Equal(2, detection.beatCycleLock);
            Assert.InRange(detection.detected_beat_cycle, 29f, 31f);
            Assert.True(changed);
            // Sixteen slots span the 30-frame cycle, so the half pulse at frame 15 falls halfway,
            // in slot 8.
            Assert.Equal(new uint[] { 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 }, detection.inter_cycle_beat_pos_16);
        }

        [Fact]
        public void TheLockDropsAfterTheErrorThresholdOfSilentCycles()
        {
            CycleDetection detection = new CycleDetection(1);
            int frame = 0;
            // Frames 0 to 300 inclusive; frame 300 is itself a pulse, which is why lastPulse is
            // 300.
            for (; frame < 301; frame++)
            {
                step(detection, pulseTrain(frame, 30, 0f));
            }
            Assert.Equal(2, detection.beatCycleLock);
            int lastPulse = 300;

            int cycles = 0;
            while (detection.beatCycleLock == 2 && cycles < 20)
            {
                frame++;
                step(detection, 0f);
                // Counts whole silent periods since the last pulse, for example frame 361 gives 61
                // / 30 = 2; the limit of 20 keeps the loop finite.
                cycles = (frame - lastPulse) / 30;
            }

            Assert.Equal(0, detection.beatCycleLock);
            Assert.Equal(detection.beat_cycle_error_cnt_th, cycles);
        }
    }
}
