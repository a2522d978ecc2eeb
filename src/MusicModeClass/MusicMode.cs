/*
 * Turns per-frame frequency-band energy into haptic beat packets sent over Bluetooth LE. Each
 * runMusicMode call feeds a low-band value and a summed high-band value into two CycleDetection
 * instances. cycleDetectionSwitch picks which detector drives output, and that detector's counters
 * are copied into fields. While the chosen detector is locked and cycle detection mode is on,
 * beats are timed on a 32-slot grid and looked up in per-rhythm bit patterns; otherwise each
 * detected beat is sent at once. Every path ends in sendBeatData, and initMusicMode (run by the
 * constructor) must precede runMusicMode.
 */
namespace BravaVex.MusicModeClass
{
    using BravaVex.Bluetooth;
    using BravaVex.MusicCycleDetection;
    using BravaVex.Pages;
    using System;
    using System.Windows;

    /// <summary>
    /// State here carries over between runMusicMode calls, so one instance must see consecutive
    /// frames for wrap detection and the one-shot beat window to work.
    /// </summary>
    class MusicMode
    {
        /// <summary>
        /// Its devices list is walked in sendBeatData, and each packet goes to every entry.
        /// </summary>
        private BluetoothLE ble;

        // For MusicCycleDetection
        private const int numberOfRhythm = 11;
        private const int MaxDelay = 63;
        
        /// <summary>
        /// Both detectors receive input every frame; cycleDetectionSwitch decides which one's
        /// counters drive output, and ChangeRhythm reads beat positions from the active one.
        /// </summary>
        private CycleDetection lowFrequencyCycleDetection, highFrequencyCycleDetection;
        /// <summary>
        /// Copied each frame from the low-frequency detector only, whatever cycleDetectionSwitch
        /// says; it drives the unlocked path in runMusicMode.
        /// </summary>
        private bool beat_detection;
        /// <summary>
        /// Latest frame's band values; SendBeatByCycleCounter emits nothing unless low exceeds 5 or
        /// high exceeds 2.
        /// </summary>
        private static float lowfSignal = 0f;
        private static float highfSignal = 0f;

        private bool never_enter_lock = true;        
        /// <summary>
        /// Position inside the current detected cycle, copied from the active detector each frame
        /// and stretched in SendBeatByCycleCounter.
        /// </summary>
        private float cycle_cnt;
        private float detected_beat_cycle = 0f;                   // Remain last detected_beat_cycle

        /// <summary>
        /// beatCycleLock keeps the lock value seen last frame and beatCycleLock_new holds this
        /// frame's, so runMusicMode can react once on a change; 2 is treated as locked.
        /// </summary>
        private int beatCycleLock;
        private int beatCycleLock_new;
        /// <summary>
        /// Bar counter from the active detector; its value offsets the stretched cycle and its
        /// parity alternates sides for beat_random_cnt 2.
        /// </summary>
        private int bar_cnt;
        /// <summary>
        /// When the detector reports 1, ChangeRhythm rebuilds pattern 0 and clears the flag in both
        /// detectors.
        /// </summary>
        private int inter_cycle_beat_change;
        /// <summary>
        /// Set to 1 once a slot has fired and cleared by the next audible frame outside the window,
        /// so one slot fires at most once.
        /// </summary>
        private int double_beat_check;                                          // For Beat Check Window
        /// <summary>
        /// Side mode for beat style 2, from 0 to 3: both sides, one side, bar-alternating, or the
        /// other side.
        /// </summary>
        private int beat_random_cnt;
        /// <summary>
        /// Frames since the last style-2 main beat, saturating at 5; the off beat fires when it
        /// reaches 3.
        /// </summary>
        private int offbeat_cnt;

        /// <summary>
        /// Scale from MeasureBeatPower, between 0.4 and 1, applied to every output power in
        /// sendBeatData.
        /// </summary>
        private float beatPowerBySignal = 1f;
        /// <summary>
        /// Previous-frame counters; a drop from above 90% to below 10% of the cycle marks a wrap.
        /// </summary>
        private float pre_cycle_cnt;
        private float pre_modified_cycle_cnt;
        /// <summary>
        /// 1 for downbeats and sub beats, 0.8 for other main beats; also passed to the off beat.
        /// </summary>
        private float beat_power_scale = 1f;
        /// <summary>
        /// Counts stretched-cycle wraps modulo 4, so a new rhythm is picked every fourth wrap.
        /// </summary>
        private int rhythm4CycleCount = 0;
        /// <summary>
        /// Order value of the current rhythm; getNextRhythmIndex looks for the smallest order above
        /// it.
        /// </summary>
        private int rhythmModeOrderIndex = 0;


        /// <summary>
        /// One 32-slot pattern per rhythm, indexed by MusicRhythmPage.SelectedRhythm; entry 0 is
        /// rebuilt by ChangeRhythm from detected beats.
        /// </summary>
        private uint[] main_beat_output_position = new uint[numberOfRhythm];
        private uint[] sub_beat_output_position = new uint[numberOfRhythm];

        /// <summary>
        /// 0 searching, 1 low band drives, 2 high band drives; static, so it is shared by every
        /// instance and reset by initMusicMode.
        /// </summary>
        public static int cycleDetectionSwitch = 0;
        public static float beatPower = 1f;     // From Setting, Global Variable
        public static float subBeatPower = 1f;  // From Setting, Global Variable
        /// <summary>
        /// Per-channel on-time bytes written into packets; a channel that is off gets 255 instead.
        /// </summary>
        private static byte mainL_beat_on_time = 5;
        private static byte mainR_beat_on_time = 5;
        private static byte trail_on_time = 23;
        private static byte sub_beat_on_time = 3;
        
        // Constructor
        public MusicMode(BluetoothLE ble)
        {
            this.ble = ble;
            initMusicMode();
        }

        // Destructor
        ~MusicMode()
        {
        }

        /// <summary>
        /// Resets all state and creates new detectors, so any cycle history is lost and pattern 0
        /// returns to its default. offbeat_cnt starts saturated at 5, so no off beat fires before a
        /// main beat resets it.
        /// </summary>
        public void initMusicMode()
        {
            lowFrequencyCycleDetection = new CycleDetection(1);
            highFrequencyCycleDetection = new CycleDetection(2);

            // Default Music for no sync - At Least one beat sent for every 2-sec
            main_beat_output_position = new uint[numberOfRhythm] { 0, 2147516416u, 2147483776u, 2148040712u, 2147485704u, 2147516928u, 2147518472u, 2147516544u, 2181070976u, 2147615232u, 2148040712u };
            sub_beat_output_position = new uint[numberOfRhythm] { 0, 8388736u, 8421384u, 142739584u, 8519808u, 8519808u, 8519808u, 134744072u, 526344u, 8388736u, 8390656u };

            lowfSignal = 0;
            highfSignal = 0;
            cycleDetectionSwitch = 0;

            beat_detection = false;
            cycle_cnt = 0;
            detected_beat_cycle = 0f;

            beatCycleLock = 0;
            beatCycleLock_new = 0;
            offbeat_cnt = 5;

            never_enter_lock = true;

            pre_cycle_cnt = 0;
            pre_modified_cycle_cnt = 0;
            bar_cnt = 0;
            beat_random_cnt = 0;
            inter_cycle_beat_change = 0;
            double_beat_check = 0;
            
            rhythm4CycleCount = 0;
            rhythmModeOrderIndex = 0;
        }

        
        /// <summary>
        /// Per-frame entry point: reads row currentLatency of the left FFT array, with column 0 as
        /// the low band and columns 8 to 11 summed as the high band, updates detector selection,
        /// then sends grid-timed or direct beats.
        /// </summary>
        public void runMusicMode(int currentLatency, float[,] delayedCombinedFFTOutData_L, float[,] delayedCombinedFFTOutData_R)
        {
            // Maps the power settings linearly onto a multiplier, for example mainPower 50 gives
            // 50 * 0.005 + 0.5 = 0.75.
            beatPower = (MainWindow.userSetting.mainPower * 0.005f + 0.5f);
            subBeatPower = (MainWindow.userSetting.subPower * 0.005f + 0.5f);

            // After a style-2 main beat resets it to 0 (after this frame's check), it reaches 3 on
            // the third following frame, which triggers the off beat.
            if (offbeat_cnt < 5)
                offbeat_cnt += 1;

            lowfSignal = delayedCombinedFFTOutData_L[currentLatency, 0];

            highfSignal = delayedCombinedFFTOutData_L[currentLatency, 8] +
                          delayedCombinedFFTOutData_L[currentLatency, 9] +
                          delayedCombinedFFTOutData_L[currentLatency, 10] +
                          delayedCombinedFFTOutData_L[currentLatency, 11];


            // Cut Off : 0 ~ (250) ~ 500
            lowFrequencyCycleDetection.getInputSignal(lowfSignal);

            // Cut Off : 600Hz, 1200Hz, 2500Hz, 5000Hz, 높은음
            highFrequencyCycleDetection.getInputSignal(highfSignal);


            // While searching, only the low detector's runCycleDetection is called; once locked,
            // both run, in an order that depends on the band in use.
            if (cycleDetectionSwitch == 1)
            {
                highFrequencyCycleDetection.runCycleDetection(false);
                lowFrequencyCycleDetection.runCycleDetection(false);
            }
            else if (cycleDetectionSwitch == 2)
            {
                lowFrequencyCycleDetection.runCycleDetection(false);                  // Completely Separate
                highFrequencyCycleDetection.runCycleDetection(false);                  // Completely Separate
            }
            else
            {
                lowFrequencyCycleDetection.runCycleDetection(false);
            }



            // Music Mode State Transmission
            if (cycleDetectionSwitch == 0 && lowFrequencyCycleDetection.beatCycleLock == 2)
            {
                // From search, the low band wins if both detectors report lock in the same frame,
                // because its check comes first.
                cycleDetectionSwitch = 1;
                Console.WriteLine(" **** Cycle Lock by low frequency signal *************************** \n ");
            }
            else if (cycleDetectionSwitch == 0 && highFrequencyCycleDetection.beatCycleLock == 2)
            {
                cycleDetectionSwitch = 2;
                Console.WriteLine(" **** Cycle Lock by high frequency signal *************************** \n ");
            }
            else if (cycleDetectionSwitch > 0 && lowFrequencyCycleDetection.beatCycleLock == 0 && highFrequencyCycleDetection.beatCycleLock == 0)
            {
                // Search resumes only when both detectors report 0; a value of 1 in either keeps
                // the current choice.
                cycleDetectionSwitch = 0;            // Search for cycle
            }
            else if (cycleDetectionSwitch == 2 && lowFrequencyCycleDetection.beatCycleLock == 2 &&
                     lowFrequencyCycleDetection.beat_cycle_error_cnt < 2 && lowFrequencyCycleDetection.beat_cycle_sum_cnt > 7)
            {
                // Returns from the high band to the low band once the low detector is locked with
                // fewer than 2 errors and more than 7 summed cycles.
                cycleDetectionSwitch = 1;
                Console.WriteLine(" **** Cycle Detection Module Changed ***************************1 \n");
            }

            // Switch values 0 and 1 both make the low detector primary.
            CycleDetection pCD, otherCD;

            if (cycleDetectionSwitch <= 1)            // Low frequency High 1 
            {
                pCD = lowFrequencyCycleDetection;
                otherCD = highFrequencyCycleDetection;
            }
            else
            {
                pCD = highFrequencyCycleDetection;
                otherCD = lowFrequencyCycleDetection;
            }

            // Hands over when the primary is within one error of its threshold while the other is
            // locked and still below that margin.
            if (pCD.beatCycleLock == 2 && pCD.beat_cycle_error_cnt >= pCD.beat_cycle_error_cnt_th - 1 &&
                    otherCD.beatCycleLock == 2 && otherCD.beat_cycle_error_cnt < otherCD.beat_cycle_error_cnt_th - 1)
            {
                // Toggles 1 and 2, for example 2 % 2 + 1 = 1; the counters below still come from
                // the pCD chosen above, so the swap takes effect next frame.
                cycleDetectionSwitch = (cycleDetectionSwitch % 2) + 1;
                Console.WriteLine(" **** Cycle Detection Module Changed *************************** \n ");
            }

            cycle_cnt = pCD.cycle_cnt;
            beatCycleLock_new = pCD.beatCycleLock;
            detected_beat_cycle = pCD.detected_beat_cycle;
             
            bar_cnt = pCD.bar_cnt;
            inter_cycle_beat_change = pCD.inter_cycle_beat_change;
            beat_detection = lowFrequencyCycleDetection.beat_detection;


            // Acts only on a lock change; entering lock with RhythmOption[0] equal to 0 restarts
            // the rhythm order from the first listed rhythm.
            if (beatCycleLock != beatCycleLock_new)
            {
                beatCycleLock = beatCycleLock_new;
                if (beatCycleLock == 2 && MusicRhythmPage.RhythmOption[0] == 0)
                {
                    rhythmModeOrderIndex = 0;
                    getNextRhythmIndex();
                }
            }
            
            // Grid timing needs both a locked detector and cycle detection mode; otherwise beats
            // go out as they are detected.
            if (beatCycleLock == 2 && MainWindow.userSetting.cycleDetectionMode)
            {
                if (inter_cycle_beat_change == 1)
                    ChangeRhythm();

                SendBeatByCycleCounter(delayedCombinedFFTOutData_L);

                // Off beat for style 2, sent on the third frame after the last main beat.
                if (MainWindow.userSetting.beatStyle == 2 && offbeat_cnt == 3)                      // 2
                    SendMainBeat2ByCycleCounter(beat_power_scale);
            }
            else
            {
                if (beat_detection)
                {
                    SendMainBeat(delayedCombinedFFTOutData_L);
                    // Dispatcher.Invoke runs the animation on the UI thread and waits for it, so
                    // this frame pauses until it finishes.
                    Application.Current.Dispatcher.Invoke(() => MainWindow.main.latencyAnimationStart());
                }

                // Outside the grid path the selection is reset to the detected-pattern entry on
                // every frame.
                MusicRhythmPage.SelectedRhythm = 0;
            }


        }

        /// <summary>
        /// With a chance of one in four, picks a new side mode from 0 to 3; NextDouble is below 1,
        /// so the product truncates to 0 through 3. Otherwise the previous mode stays.
        /// </summary>
        private void SetRandomBeatMode()
        {
            Random rand = new Random();
            int state = (int)(rand.NextDouble() * 4);

            if (state == 0) // 0 1 1 0
            {
                beat_random_cnt = (int)(rand.NextDouble() * 4);
            }
        }
        /// <summary>
        /// Takes the peak band energy in a seven-row window around the latency setting, not the
        /// currentLatency passed to runMusicMode, and rates it against 65% of the active detector's
        /// signal_peak. Rows outside 0 to 72 are skipped.
        /// </summary>
        private void MeasureBeatPower(float[,] delayedCombinedFFTOutData_L)
        {
            float peak_msr_A = 0, peak_msr_B = 0;
            int sig_delay = MainWindow.userSetting.latency;

            for (int i = (sig_delay - 3); i <= (sig_delay + 3); i++)
            {
                if (i >= 0 && i < 73)
                {
                    if (cycleDetectionSwitch == 2)
                    {
                        if (delayedCombinedFFTOutData_L[i, 8] + delayedCombinedFFTOutData_L[i, 9] +
                            delayedCombinedFFTOutData_L[i, 10] + delayedCombinedFFTOutData_L[i, 11] > peak_msr_A)
                        {
                            peak_msr_A = delayedCombinedFFTOutData_L[i, 8] + delayedCombinedFFTOutData_L[i, 9] +
                                            delayedCombinedFFTOutData_L[i, 10] + delayedCombinedFFTOutData_L[i, 11];
                        }
                    }
                    else
                    {
                        if (delayedCombinedFFTOutData_L[i, 0] > peak_msr_A)
                            peak_msr_A = delayedCombinedFFTOutData_L[i, 0];
                    }
                }
            }

            // At small latency settings it also scans a window one detected cycle later, for
            // example cycle 20.4 rounds to 20 and latency 1 scans rows 18 to 24.
            if (beatCycleLock == 2 && MainWindow.userSetting.latency < 3)
            {
                int detected_beat_cycle_new = (int)((detected_beat_cycle) + 0.5f);

                for (int i = (sig_delay - 3 + detected_beat_cycle_new); i <= (sig_delay + 3 + detected_beat_cycle_new); i++)
                {
                    if (i >= 0 && i < 73)
                    {
                        if (cycleDetectionSwitch == 2)
                        {
                            if (delayedCombinedFFTOutData_L[i, 8] + delayedCombinedFFTOutData_L[i, 9] + delayedCombinedFFTOutData_L[i, 10] + delayedCombinedFFTOutData_L[i, 11] > peak_msr_A)
                            {
                                peak_msr_A = delayedCombinedFFTOutData_L[i, 8] + delayedCombinedFFTOutData_L[i, 9] + delayedCombinedFFTOutData_L[i, 10] + delayedCombinedFFTOutData_L[i, 11];
                            }
                        }
                        else
                        {
                            if (delayedCombinedFFTOutData_L[i, 0] > peak_msr_A)
                                peak_msr_A = delayedCombinedFFTOutData_L[i, 0];
                        }
                    }
                }

                if (peak_msr_B > peak_msr_A)
                    peak_msr_A = peak_msr_B;
            }

            // The reference follows the high detector only when switch is 2, matching the band
            // used for the peak.
            double ref_level = lowFrequencyCycleDetection.signal_peak * 0.65;
            if (cycleDetectionSwitch == 2)
                ref_level = highFrequencyCycleDetection.signal_peak * 0.65;

            // Above the reference gives 1 and below 40% of it gives 0.5; between, the ratio lies
            // from 0.4 to 1, for example reference 100 and peak 40 gives 0.4. With reference and
            // peak both 0 the last branch gives 0.4.
            if (peak_msr_A > ref_level)
                beatPowerBySignal = 1f;
            else if (peak_msr_A < (ref_level * 0.4))
                beatPowerBySignal = 0.5f;
            else if (ref_level > 0)
                beatPowerBySignal = peak_msr_A / (float)ref_level;
            else
                beatPowerBySignal = 0.4f;
        }
        /// <summary>
        /// Unlocked path: measures signal power, then sends both main channels plus trail at scale
        /// 0.8 for any beat style above 0.
        /// </summary>
        private void SendMainBeat(float[,] delayedCombinedFFTOutData_L)
        {
            MeasureBeatPower(delayedCombinedFFTOutData_L);

            if (never_enter_lock)
                beat_power_scale = 0.8f;
            else
                beat_power_scale = 0.8f;

            if (MainWindow.userSetting.beatStyle > 0)           // MM_NOTALK, MM_BEAT, MM_BEAT2)
                sendBeatData(true, true, false, true, beat_power_scale);                 // MuiscMode :  Main Right & Main Left
        }

        // Cycle Counter -> SendBluetoothData
        private void SendBeatByCycleCounter(float[,] delayedCombinedFFTOutData_L)
        {
            // Stretches the detector cycle into a window for the 32-slot patterns. With a rhythm
            // selected and a cycle under 50, four cycles join, for example cycle 40, bar 2, count
            // 10 gives window 160 and position 90. Above 140, one cycle is used. Otherwise two
            // cycles join by bar parity, for example cycle 100, bar 3, count 30 gives window 200
            // and position 130.
            float cycle_cnt_mod = 0, detected_beat_cycle_mod = 0;
            uint rhythm_change_in_4 = 0;

            if (MusicRhythmPage.SelectedRhythm > 0 && detected_beat_cycle < 50)
            {
                detected_beat_cycle_mod = detected_beat_cycle * 4;
                cycle_cnt_mod = cycle_cnt + (detected_beat_cycle) * bar_cnt;
            }
            else if (MusicRhythmPage.SelectedRhythm > 0 && detected_beat_cycle > 140)
            {
                detected_beat_cycle_mod = detected_beat_cycle;
                cycle_cnt_mod = cycle_cnt;
            }
            else
            {
                detected_beat_cycle_mod = (detected_beat_cycle) * 2;
                cycle_cnt_mod = cycle_cnt + (detected_beat_cycle) * (bar_cnt % 2);
            }

            // A wrap is a drop from above 90% to below 10% of the stretched window between frames.
            if (cycle_cnt_mod < detected_beat_cycle_mod * 0.1f && pre_modified_cycle_cnt > detected_beat_cycle_mod * 0.9f)
            {
                // With no rhythm selected the counter stays 0; otherwise every fourth wrap
                // advances to the next rhythm in the list.
                rhythm4CycleCount = ((rhythm4CycleCount + 1) % 4);

                if (MusicRhythmPage.SelectedRhythm == 0)
                    rhythm4CycleCount = 0;
                else if (rhythm4CycleCount == 0)
                    getNextRhythmIndex();
                
                // Marks this frame as a cycle start, which below pulls the beat onto slot 0.
                rhythm_change_in_4 = 1;
            }

            pre_modified_cycle_cnt = cycle_cnt_mod;

            // With no rhythm selected, a wrap of the unstretched detector cycle also counts as a
            // cycle start.
            if (MusicRhythmPage.SelectedRhythm == 0 && cycle_cnt < detected_beat_cycle * 0.1 && pre_cycle_cnt > detected_beat_cycle * 0.9f)
                rhythm_change_in_4 = 1;

            pre_cycle_cnt = cycle_cnt;


            // Quiet frames emit nothing and leave double_beat_check as it was.
            if (lowfSignal > 5 || highfSignal > 2)
            {
                // One unit of cycle_cnt_mod moves the slot position by 32 / window, and
                // beatCheckWin is half of that; for window 64 the step is 0.5 and the window 0.25.
                float beatCheckWin = (16.0f / detected_beat_cycle_mod);
                float beat_slot_position = 32 * cycle_cnt_mod / detected_beat_cycle_mod;
                int beat_slot = (int)Math.Round(beat_slot_position);

                // Signed offset from the nearest slot, between -0.5 and 0.5.
                float judgeCheckWin = (beat_slot_position - beat_slot);
                // A position that rounds to 32 is slot 0 of the next stretched cycle.
                beat_slot %= 32;
                
                // On a cycle start any later slot, or slot 0 outside the window, is forced to slot
                // 0 with zero offset, so the downbeat is not missed.
                if (rhythm_change_in_4 == 1)
                {
                    if (beat_slot > 0 || (beat_slot == 0 && judgeCheckWin >= beatCheckWin))
                    {
                        judgeCheckWin = 0;
                        beat_slot = 0;
                    }
                }
                
                if (rhythm_change_in_4 == 1)
                {
                    if (beat_slot > 16 || (beat_slot == 16 && judgeCheckWin >= beatCheckWin))
                    {
                        judgeCheckWin = 0;
                        beat_slot = 0;
                    }
                }

                // Fires only when the frame lands within the window of a slot and the previous
                // audible frame did not fire; the small tolerance lets borderline offsets qualify.
                if (double_beat_check == 0 &&
                        System.Math.Abs(judgeCheckWin) < beatCheckWin + 0.00002f)
                {
                    double_beat_check = 1;

                    // Each pattern is a 32-slot word read from the most significant bit down, so
                    // slot n is bit 31 - n. Slot 0 is the top bit and slot 16 is bit 15.
                    uint main_on = (main_beat_output_position[MusicRhythmPage.SelectedRhythm] >> (31 - beat_slot)) & 1;
                    uint sub_on = (sub_beat_output_position[MusicRhythmPage.SelectedRhythm] >> (31 - beat_slot)) & 1;

                    if (main_on == 1)
                    {
                        // Downbeat slots 0 and 16 remeasure signal power and may reroll the side
                        // mode at full scale; other main slots use 0.8 and the last measured
                        // power.
                        if (beat_slot == 0 || beat_slot == 16)
                        {
                            MeasureBeatPower(delayedCombinedFFTOutData_L);
                            SetRandomBeatMode();
                            beat_power_scale = 1;
                        }
                        else
                        {
                            beat_power_scale = 0.8f;
                        }

                        SendBluetoothData(beat_power_scale);
                        if (MainWindow.userSetting.beatStyle == 2)                    // MM_BEAT2
                        {
                            // Starts the off-beat countdown checked in runMusicMode.
                            offbeat_cnt = 0;
                        }
                    }

                    // Sub beats are independent of the main bit and always go out at scale 1.
                    if (sub_on == 1)
                    {
                        beat_power_scale = 1;
                        SendBluetoothData_Sub_Beat(beat_power_scale);
                    }
                }
                else
                {
                    double_beat_check = 0;
                }
            }
        }

        /// <summary>
        /// Sends only for side modes 1 and 3, to the opposite main channel from the one
        /// SendBluetoothData uses in that mode, without trail; modes 0 and 2 send nothing.
        /// </summary>
        private void SendMainBeat2ByCycleCounter(float beat_power_scale)
        {
            if (beat_random_cnt == 1)
                sendBeatData(false, true, false, false, beat_power_scale);                  // MuiscMode : Main Left
            else if (beat_random_cnt == 3)
                sendBeatData(true, false, false, false, beat_power_scale);                 // MuiscMode : Main Right

        }

        /// <summary>
        /// RhythmOption holds an order value per rhythm, and values of 0 or below mean not listed.
        /// It picks the smallest order above rhythmModeOrderIndex, ties going to the lower index,
        /// and wraps to the start when none is left. For example, orders 3 and 1 with current 1
        /// choose order 3; the next call wraps and chooses order 1.
        /// </summary>
        private void getNextRhythmIndex()
        {
            int minimum_val, Option;

            // Sentinel meaning nothing found yet; orders are expected to stay below it.
            minimum_val = 30000;

            for (int temp = 1; temp < numberOfRhythm; temp++)
            {
                Option = MusicRhythmPage.RhythmOption[temp] - rhythmModeOrderIndex;

                if (Option > 0 && Option < minimum_val)
                {
                    minimum_val = Option;
                    MusicRhythmPage.SelectedRhythm = temp;
                }
            }

            // Retries from order 0 so the list wraps around.
            if (minimum_val == 30000)       // No More Rhythm in List
            {
                rhythmModeOrderIndex = 0;

                for (int temp = 1; temp < numberOfRhythm; temp++)
                {
                    Option = MusicRhythmPage.RhythmOption[temp] - rhythmModeOrderIndex;

                    if (Option > 0 && Option < minimum_val)
                    {
                        minimum_val = Option;
                        MusicRhythmPage.SelectedRhythm = temp;
                    }
                }
            }

            if (minimum_val < 30000)
            {
                rhythmModeOrderIndex = MusicRhythmPage.RhythmOption[MusicRhythmPage.SelectedRhythm];
            }
            else                        // No Rhythm in List
            {
                // Nothing listed, so the detected-pattern entry is used.
                MusicRhythmPage.SelectedRhythm = 0;
            }
        }

        /// <summary>
        /// Style 1 fires both main channels with trail; style 2 picks sides by beat_random_cnt, and
        /// mode 2 alternates by bar parity; other styles send nothing.
        /// </summary>
        private void SendBluetoothData(float beat_power_scale)
        {
            if (MainWindow.userSetting.beatStyle == 1)                      // MM_BEAT            : Main to Both Band, Sub to Trail Band
            {
                sendBeatData(true, true, false, true, beat_power_scale);              // MuiscMode : Main Right & Main Left & trail1
            }
            else if (MainWindow.userSetting.beatStyle == 2)                 // MM_BEAT2           : Main to interchanging Band, Sub to Trail Band
            {
                if (beat_random_cnt == 0)               // On Right and Left
                {
                    sendBeatData(true, true, false, true, beat_power_scale);          // MuiscMode : Main Right & Main Left & trail1
                }
                else if (beat_random_cnt == 1)          // On Left
                {
                    sendBeatData(true, false, false, true, beat_power_scale);     // MuiscMode : Main Left & trail1
                }
                else if (beat_random_cnt == 2)
                {
                    if (bar_cnt % 2 == 0)
                    {
                        sendBeatData(true, false, false, true, beat_power_scale);     // MuiscMode : Main Left & trail1
                    }
                    else
                    {
                        sendBeatData(false, true, false, true, beat_power_scale);     // MuiscMode : Main Right & trail1
                    }
                }
                else if (beat_random_cnt == 3)          // On Right
                {
                    sendBeatData(false, true, false, true, beat_power_scale);     // MuiscMode : Main Right & trail1
                }
            }
        }

        /// <summary>
        /// Sends only the sub channel, with both main channels off.
        /// </summary>
        private void SendBluetoothData_Sub_Beat(float beat_power_scale)
        {
            if (MainWindow.userSetting.beatStyle > 0)           // MM_NOTALK, MM_BEAT, MM_BEAT2   : Sub to Both Band
                sendBeatData(false, false, true, false, beat_power_scale);        // MuiscMode : Sub Right & Sub Left
        }


        // Common Send Bluetooth Data Function
        private void sendBeatData(bool mainR, bool mainL, bool sub, bool trail1, float power_scale)
        {
            // Nothing is sent during opening mode or when main power is 0, and that also silences
            // sub and trail beats.
            if (BluetoothLE.openingMode)
                return;

            if (MainWindow.userSetting.mainPower == 0)
                return;
            
            // Without a reverb style trailweight stays 0, so trail output is 0; styles 1 to 3
            // trade lower trail_power for a higher weight.
            byte trail_power = 150;
            float trailweight = 0.0f;   // v1.2

            if (MainWindow.userSetting.beatReverb == 1)          // Style 1
            {
                trail_power = 60;
                trailweight = 0.32f;
            }
            else if (MainWindow.userSetting.beatReverb == 2)       // Style 2
            {
                trail_power = 40;
                trailweight = 0.36f;
            }
            else if (MainWindow.userSetting.beatReverb == 3)       // Style 3
            {
                trail_power = 20;
                trailweight = 0.42f;
            }


            // Priority : Type > Mode > Setting
            byte mainR_output_value = (byte)(100.0f * beatPower * beatPowerBySignal * power_scale);     // Beat Power Type, Signal
            // The cast truncates, for example 100 * 0.75 * 1 * 0.8 gives 60; trail with style 1
            // gives 100 * 0.32 * 0.75 * 0.8 = 19.2, stored as 19.
            byte mainL_output_value = (byte)(100.0f * beatPower * beatPowerBySignal * power_scale);     // Beat Power Type, Signal
            byte sub_output_value = (byte)(100.0f * beatPower * subBeatPower * beatPowerBySignal * power_scale);   // Beat Power Type, Signal
            byte trail1_output_value = (byte)(100.0f * (trailweight) * beatPower * beatPowerBySignal * power_scale);

            
            byte mainR_on_time, mainR_power;
            if (mainR)
            {
                mainR_on_time = mainR_beat_on_time;
                mainR_power = mainR_output_value;
            }
            else 
            {
                mainR_on_time = 255;
                mainR_power = 0;
            }
                
            byte mainL_on_time, mainL_power;
            if (mainL)
            {
                mainL_on_time = mainL_beat_on_time;
                mainL_power = mainL_output_value;
            }
            else 
            {
                mainL_on_time = 255;
                mainL_power = 0;
            }
                
            // Sub and trail share one field group, with sub taking precedence; a channel that is
            // off gets on-time 255 and power 0.
            byte sub_or_trail_on_time, sub_or_trail_power, sub_or_trail_frequency;
            if (sub)
            {
                sub_or_trail_on_time = sub_beat_on_time;
                sub_or_trail_power = sub_output_value;
                sub_or_trail_frequency = 54;
            }
            else if (trail1)
            {
                sub_or_trail_on_time = trail_on_time;
                sub_or_trail_power = trail1_output_value;
                sub_or_trail_frequency = 2;
            }
            else
            {
                sub_or_trail_on_time = 255;
                sub_or_trail_power = 0;
                sub_or_trail_frequency = 255;
            }
            

            

            // Sixteen-byte packet: a fixed lead byte and a 0, the sub-or-trail triple, the
            // right-main triple and the left-main triple each followed by trail_power, four zeros
            // and a fixed final byte.
            byte[] out_data = new byte[] { 0x02, 0, sub_or_trail_on_time, sub_or_trail_power, sub_or_trail_frequency,
                    mainR_on_time, mainR_power, trail_power,
                    mainL_on_time, mainL_power, trail_power,
                    0, 0, 0, 0, 3 };

            // The same packet goes to each device in turn.
            for (int i = 0; i < ble.devices.Count; i++)
            {
                ble.sendBytes(out_data, ble.devices[i]);
            }
        }

        /// <summary>
        /// Re-checks the selection after rhythm options change: RhythmOption[0] equal to 1 forces
        /// rhythm 0, and a missing or delisted selection restarts the order search when allowed.
        /// </summary>
        public void rhythmDataChanged()
        {
            if (MusicRhythmPage.RhythmOption[0] == 1)
            {
                MusicRhythmPage.SelectedRhythm = 0;
            }
            else if (MusicRhythmPage.SelectedRhythm == 0 && beatCycleLock == 2)
            {
                rhythmModeOrderIndex = 0;
                getNextRhythmIndex();
            }
            else if (MusicRhythmPage.RhythmOption[MusicRhythmPage.SelectedRhythm] == 0)
            {
                rhythmModeOrderIndex = 0;
                getNextRhythmIndex();
            }
        }

        /// <summary>
        /// Rebuilds pattern 0 from the active detector's 16 beat positions: positions 1 to 7 add
        /// main bits and 8 to 15 add sub bits. Shifting the two-bit mask by pos sets slots pos and
        /// pos + 16, so position 4 sets slots 4 and 20 and both halves repeat.
        /// </summary>
        private void ChangeRhythm()
        {
            int pos;
            uint bPos;

            main_beat_output_position[0] = 0b10000000000000010000000000000000;         // Beat in Main Every Cycle
            sub_beat_output_position[0] = 0b00000000000000000000000000000000;         // Beat in Sub   Every Cycle

            for (pos = 1; pos < 8; pos++)
            {
                if (cycleDetectionSwitch == 1)                   // Low frequency Input
                {
                    bPos = lowFrequencyCycleDetection.inter_cycle_beat_pos_16[pos];
                }
                else
                {
                    bPos = highFrequencyCycleDetection.inter_cycle_beat_pos_16[pos];
                }

                if (bPos == 1)
                    main_beat_output_position[0] = main_beat_output_position[0] | (0b10000000000000010000000000000000 >> pos);
            }

            for (pos = 8; pos < 16; pos++)
            {
                if (cycleDetectionSwitch == 1)                   // Low frequency Input
                {
                    bPos = lowFrequencyCycleDetection.inter_cycle_beat_pos_16[pos];
                }
                else
                {
                    bPos = highFrequencyCycleDetection.inter_cycle_beat_pos_16[pos];
                }

                if (bPos == 1)
                    sub_beat_output_position[0] = sub_beat_output_position[0] | (0b10000000000000010000000000000000 >> pos);
            }


            uint beatCounter;
            beatCounter = 0;

            // Counts the positions the detector marked in the 16-position array.
            for (int i = 0; i < 16; i++)
            {
                if (cycleDetectionSwitch == 1)                   // Low frequency Input
                {
                    beatCounter = beatCounter + lowFrequencyCycleDetection.inter_cycle_beat_pos_16[i];
                }
                else
                {
                    beatCounter = beatCounter + highFrequencyCycleDetection.inter_cycle_beat_pos_16[i];
                }
            }


            // A sparse pattern, with fewer than 3 marked positions and the masked main and sub
            // bits clear, gets a fixed extra sub bit.
            if (beatCounter < 3 &&
                ((main_beat_output_position[0] & 0x01000000) == 0) &&
                ((sub_beat_output_position[0] & 0x00C00000) == 0))
            {
                sub_beat_output_position[0] = sub_beat_output_position[0] | 0x00000080;                                  // trail1 Fixed

                // Cycles longer than 120 add one more sub bit.
                if (detected_beat_cycle > 120)
                    sub_beat_output_position[0] = sub_beat_output_position[0] | 0x00800000;                               // Original Sub for Low Tempos
            }

            // Clearing both flags makes ChangeRhythm run once per reported change.
            lowFrequencyCycleDetection.inter_cycle_beat_change = 0;
            highFrequencyCycleDetection.inter_cycle_beat_change = 0;
        }
    }
}
