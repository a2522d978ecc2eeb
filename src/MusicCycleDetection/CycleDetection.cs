using System;

namespace BravaVex.MusicCycleDetection
{
    /// <summary>
    /// Finds the beat cycle of one band level, fed once a frame (16 ms in music mode). Onsets are
    /// rises well above the recent floor. The intervals between strong onsets give the cycle;
    /// three that agree lock it, and from then on cycle_cnt runs through the cycle, pulled back in
    /// line by onsets near each start. The lock is lost after beat_cycle_error_cnt_th cycles in a
    /// row that start with no onset.
    /// </summary>
    public class CycleDetection
    {
        /// <summary>
        /// Chooses a console log: 6 for WaveformCapture's sample counts, 7 for the movie and game
        /// levels, 0 for none.
        /// </summary>
        public static int LOG_MODE = 0;

        private const float minCycle = 18f;                 // about 200 BPM at 16 ms a frame
        private const float maxCycle = 160f;
        private const int refractoryFrames = 6;
        private const float onsetRatio = 0.3f;              // rise over the floor, against signal_peak
        private const float strongRatio = 0.65f;            // a strong onset, as MusicMode measures beats
        private const float peakDecay = 0.995f;
        private const float floorRise = 0.1f;
        private const float phasePull = 0.5f;
        private const float cyclePull = 0.1f;
        private const float positionOn = 0.5f;              // hysteresis of the 16 positions
        private const float positionOff = 0.25f;
        private const float positionWeight = 0.25f;

        private int type;
        private float minimumLevel;                         // MusicMode's send levels: 5 low, 2 high

        private float inputSignal;
        private float signalFloor;
        private int frame_cnt;
        private int last_onset_frame = -1000;
        private int last_strong_onset_frame = -1000;
        private float candidate_cycle;
        private int candidate_match_cnt;
        private int near_onset_frame = -1000;
        private bool start_window_checked;
        private float[] position_score = new float[16];
        private bool[] position_hit = new bool[16];

        public bool beat_detection;
        public float signal_peak;
        public float detected_beat_cycle;
        public int beatCycleLock;
        public float cycle_cnt;
        public int bar_cnt;
        public int beat_cycle_sum_cnt;
        public int beat_cycle_error_cnt;
        public int beat_cycle_error_cnt_th = 4;
        public uint[] inter_cycle_beat_pos_16 = new uint[16];
        public int inter_cycle_beat_change;

        /// <summary>
        /// Type 1 follows the low band, type 2 the high band.
        /// </summary>
        public CycleDetection(int type)
        {
            this.type = type;
            minimumLevel = (type == 1) ? 5f : 2f;
        }

        public void getInputSignal(float signal)
        {
            inputSignal = signal;
        }

        /// <summary>
        /// Processes the frame given to getInputSignal. printLog writes each onset to the console.
        /// </summary>
        public bool runCycleDetection(bool printLog)
        {
            frame_cnt++;

            if (inputSignal > signal_peak)
                signal_peak = inputSignal;
            else
                signal_peak *= peakDecay;

            float rise = inputSignal - signalFloor;
            beat_detection = inputSignal > minimumLevel && rise > signal_peak * onsetRatio &&
                             frame_cnt - last_onset_frame >= refractoryFrames;

            if (inputSignal < signalFloor)
                signalFloor = inputSignal;
            else
                signalFloor += (inputSignal - signalFloor) * floorRise;

            if (beat_detection)
                last_onset_frame = frame_cnt;

            if (beatCycleLock == 2)
                followCycle();
            else if (beat_detection && inputSignal >= signal_peak * strongRatio)
                searchCycle();

            if (printLog && beat_detection)
            {
                Console.WriteLine($"CycleDetection {type} frame {frame_cnt}: onset {inputSignal}, lock {beatCycleLock}, cycle {detected_beat_cycle}, cnt {cycle_cnt}");
            }

            return beat_detection;
        }

        /// <summary>
        /// Runs on each strong onset while unlocked. The first interval in range is taken as the
        /// candidate (lock 1); two more that agree with it lock the cycle (lock 2). An interval of
        /// twice the candidate, a missed beat, neither confirms nor discards it.
        /// </summary>
        private void searchCycle()
        {
            float interval = frame_cnt - last_strong_onset_frame;

            // A strong onset inside a cycle is passed over, so the next interval still spans it.
            if (interval < minCycle)
                return;

            last_strong_onset_frame = frame_cnt;

            if (interval > maxCycle)
            {
                beatCycleLock = 0;
                return;
            }

            if (beatCycleLock == 1 && Math.Abs(interval - candidate_cycle) <= startWindow(candidate_cycle))
            {
                candidate_cycle = (candidate_cycle + interval) * 0.5f;
                candidate_match_cnt++;
            }
            else if (beatCycleLock == 1 && Math.Abs(interval - candidate_cycle * 2) <= startWindow(candidate_cycle * 2))
            {
                return;
            }
            else
            {
                candidate_cycle = interval;
                candidate_match_cnt = 0;
                beatCycleLock = 1;
            }
            detected_beat_cycle = candidate_cycle;

            if (candidate_match_cnt >= 2)
            {
                // This onset starts the first locked cycle.
                beatCycleLock = 2;
                cycle_cnt = 0;
                bar_cnt = 0;
                beat_cycle_sum_cnt = 0;
                beat_cycle_error_cnt = 0;
                near_onset_frame = frame_cnt;
                start_window_checked = false;
                Array.Clear(position_score, 0, 16);
                Array.Clear(position_hit, 0, 16);
                Array.Clear(inter_cycle_beat_pos_16, 0, 16);
                position_hit[0] = true;
            }
        }

        /// <summary>
        /// Runs every frame while locked: advances cycle_cnt, lets an onset near a cycle start pull
        /// the phase and the cycle length, wraps, and judges each start once its window has passed.
        /// </summary>
        private void followCycle()
        {
            cycle_cnt += 1;

            if (beat_detection)
            {
                // The phase error is the distance to the nearest cycle start; negative is early.
                float error = (cycle_cnt < detected_beat_cycle * 0.5f) ? cycle_cnt : cycle_cnt - detected_beat_cycle;
                if (Math.Abs(error) <= startWindow(detected_beat_cycle))
                {
                    near_onset_frame = frame_cnt;
                    cycle_cnt -= error * phasePull;
                    detected_beat_cycle = Math.Min(maxCycle, Math.Max(minCycle, detected_beat_cycle + error * cyclePull));
                }
            }

            if (cycle_cnt >= detected_beat_cycle)
            {
                cycle_cnt -= detected_beat_cycle;
                bar_cnt++;
                start_window_checked = false;
                updateBeatPositions();
            }

            if (beat_detection)
                position_hit[(int)Math.Round(cycle_cnt * 16 / detected_beat_cycle) % 16] = true;

            if (!start_window_checked && cycle_cnt > startWindow(detected_beat_cycle))
            {
                start_window_checked = true;
                if (frame_cnt - near_onset_frame <= 2 * startWindow(detected_beat_cycle) + 1)
                {
                    beat_cycle_sum_cnt++;
                    beat_cycle_error_cnt = 0;
                }
                else if (++beat_cycle_error_cnt >= beat_cycle_error_cnt_th)
                {
                    beatCycleLock = 0;
                    candidate_match_cnt = 0;
                    cycle_cnt = 0;
                }
            }
        }

        /// <summary>
        /// At each wrap, every position's score moves a quarter of the way to whether the last
        /// cycle had an onset there. A position turns on at 0.5, three cycles in a row, and off
        /// below 0.25.
        /// </summary>
        private void updateBeatPositions()
        {
            for (int pos = 0; pos < 16; pos++)
            {
                position_score[pos] += ((position_hit[pos] ? 1f : 0f) - position_score[pos]) * positionWeight;
                position_hit[pos] = false;

                uint on = inter_cycle_beat_pos_16[pos];
                if (on == 0 && position_score[pos] >= positionOn)
                    on = 1;
                else if (on == 1 && position_score[pos] < positionOff)
                    on = 0;

                if (on != inter_cycle_beat_pos_16[pos])
                {
                    inter_cycle_beat_pos_16[pos] = on;
                    inter_cycle_beat_change = 1;
                }
            }
        }

        /// <summary>
        /// How far from a cycle start an onset still counts as on it: a tenth of the cycle, at
        /// least 2 frames.
        /// </summary>
        private static float startWindow(float cycle)
        {
            return Math.Max(2f, cycle * 0.1f);
        }
    }
}
