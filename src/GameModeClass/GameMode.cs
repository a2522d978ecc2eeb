/*
 * Turns each tick's left and right FFT band levels into vibration duty values and sends them over
 * Bluetooth LE to every listed device, using one of four game themes. initGameMode builds the peak
 * ceilings from the stored game sensitivities, and setParameters loads the theme constants scaled
 * by mainPower. runGameMode runs once per tick: it tracks a decaying moving peak per band, maps
 * the signal through a window under that peak, slews the 0-1 outputs, thins some low-band hits
 * with a fixed pattern and passes the result to formattingBeatData. All working state persists in
 * fields between calls, so ticks must arrive one at a time and in order.
 */
using System;
using BravaVex.Bluetooth;
using BravaVex.MusicCycleDetection;
using System.Windows;


namespace BravaVex.GameModeClass
{
    class GameMode
    {
        /// <summary>
        /// Shared connection whose device list formattingBeatData walks on every send.
        /// </summary>
        BluetoothLE ble;


        /// <summary>
        /// Compared against MainWindow.userSetting.gameTheme in setParameters; each value selects
        /// one switch case.
        /// </summary>
        public const int GAME_RPG = 0;
        public const int GAME_SPORTS = 1;
        public const int GAME_FPS = 2;
        public const int GAME_CASUAL = 3;


        /// <summary>
        /// Fixed 18-step pattern read at cnt % 18 for the left low band and at (cnt + 3) % 18 for
        /// the right. A 0 marks a tick on which a strong low-band output is scaled by
        /// lowfOutputPowerRandomDown; six of the 18 entries are 0.
        /// </summary>
        int[] randomNum = new int[18] { 1, 1, 0, 1, 0, 1, 1, 1, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1 };

        /// <summary>
        /// Multiplies the moving-peak decay and every theme down step, so changing it speeds or
        /// slows all decays together.
        /// </summary>
        float stepScale;

        /// <summary>
        /// mainPower and gameTheme as seen on the previous tick; a difference makes runGameMode
        /// reload the theme parameters.
        /// </summary>
        int beatPowerControl_pre;
        int gameModeTheme_pre;

        /// <summary>
        /// Turn 0-1 outputs into duty bytes in formattingBeatData; derived from mainPower and the
        /// theme.
        /// </summary>
        float lowfBeatPowerScale;
        float highBeatPowerScale;

        float lowfSignal_L;
        float highfSignal_L;
        float lowfSignal_R;
        float highfSignal_R;


        /// <summary>
        /// Ceilings the moving peaks are clamped to, set from the sensitivities in initGameMode and
        /// fixed until the next init.
        /// </summary>
        float lowfPeakHighest;
        float highfPeakHighest;

        /// <summary>
        /// Decaying peak per band: it jumps up to any louder signal and loses a fixed fraction each
        /// tick, and it sets the mapping window.
        /// </summary>
        float lowfMovingPeak;
        float highfMovingPeak;

        /// <summary>
        /// Fraction of the ceiling below which a moving peak stops decaying.
        /// </summary>
        float lowfMinimumPeakRatio;
        float highfMinimumPeakRatio;

        float lowfMovingPeakDownRatio;
        float highfMovingPeakDownRatio;

        /// <summary>
        /// RangeMaxRatio scales the moving peak to the top of the window, and RangeMaxMinRatio
        /// scales that top down to the bottom.
        /// </summary>
        float lowfRangeMaxRatio;
        float highfRangeMaxRatio;
        float lowfRangeMaxMinRatio;
        float highfRangeMaxMinRatio;


        float lowfRangeMax;
        float lowfRangeMin;

        float highfRangeMax;
        float highfRangeMin;

        /// <summary>
        /// Slewed 0-1 outputs kept between ticks; each moves toward the new mapped value by at most
        /// the theme up or down step.
        /// </summary>
        float lowfOutputPower_L;
        float lowfOutputPower_R;
        /// <summary>
        /// Factor applied on thinned ticks; 1 leaves the hit unchanged.
        /// </summary>
        float lowfOutputPowerRandomDown;


        float highfOutputPower_L;
        float highfOutputPower_R;
        float highfOutputPowerLimit;

        /// <summary>
        /// Smoothed level of the louder low output; thinning only happens once it passes 0.3.
        /// </summary>
        float lowfOutputPower_avg;

        float lowfPowerUpStep;
        float lowfPowerDownStep;

        float highfPowerUpStep;
        float highfPowerDownStep;




        byte onTime = 5;


        /// <summary>
        /// Tick counter that indexes randomNum; it advances at the end of each runGameMode call.
        /// </summary>
        int cnt;


        //좌우 싱크용
        float[] mainL_beat_power_delay = new float[3];




        /// <summary>
        /// stepScale is set before initGameMode because setParameters, called from there,
        /// multiplies the down steps by it.
        /// </summary>
        public GameMode(BluetoothLE ble)
        {
            this.ble = ble;

            stepScale = 1.8f;

            // 0.0032 * 1.8 = 0.00576, so a moving peak above its floor loses about 0.58% of itself
            // each tick.
            lowfMovingPeakDownRatio = 0.0032f * stepScale;
            highfMovingPeakDownRatio = 0.0032f * stepScale;

            initGameMode();

        }

        ~GameMode()
        { }

        /// <summary>
        /// Stores the default sensitivities first so that the reinitialised ceilings come from
        /// them.
        /// </summary>
        public void resetGameModeVibrationSensitivy()
        {
            setVibrationSensitivity();
            initGameMode();
        }
        /// <summary>
        /// Also zeroes the shared MainWindow.timerCnt and clears the mono delay line, so output
        /// restarts from a clean state.
        /// </summary>
        public void initGameMode()
        {
            MainWindow.timerCnt = 0;


            for (int i = 0; i < 3; i++)
            {
                mainL_beat_power_delay[i] = 0;
            }


            // Low uses (sensitivity / 2 + 20)^2.8 * 0.14 and high uses (sensitivity / 2 + 10)^2.8
            // * 0.04. With the defaults of 120 and 140 both bases are 80, giving ceilings of about
            // 29,800 and 8,500.
            lowfPeakHighest = (float)(Math.Pow((MainWindow.userSetting.lowfVibrationSensitivity_game / 2.0) + 20, 2.8) * 0.14);
            highfPeakHighest = (float)(Math.Pow((MainWindow.userSetting.highfVibrationSensitivity_game / 2.0) + 10, 2.8) * 0.04);

            // Starting at the ceiling makes early input map low; the peak then decays toward
            // ceiling * minimum ratio.
            lowfMovingPeak = lowfPeakHighest;
            highfMovingPeak = highfPeakHighest;
            lowfOutputPower_avg = 0;

            setParameters();

        }

        /// <summary>
        /// Only writes and saves the values; they affect the ceilings once initGameMode runs.
        /// </summary>
        public void setVibrationSensitivity()
        {
            MainWindow.userSetting.lowfVibrationSensitivity_game = 120;
            MainWindow.userSetting.highfVibrationSensitivity_game = 140;
            MainWindow.saveUserSetting();
        }
        /// <summary>
        /// A gameTheme outside 0 to 3 matches no case and leaves every parameter as it was.
        /// </summary>
        private void setParameters()
        {
            int beatPowerControl = MainWindow.userSetting.mainPower;

            switch (MainWindow.userSetting.gameTheme)
            {
                case GAME_RPG:  //RPG
                    // With mainPower 50 this gives 0.485, so a full low output becomes duty 48
                    // after the byte cast.
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.47f + 0.25f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.35f;

                    lowfMinimumPeakRatio = 0.3f;
                    highfMinimumPeakRatio = 0.4f;

                    lowfRangeMaxRatio = 0.95f;
                    highfRangeMaxRatio = 0.95f;

                    lowfRangeMaxMinRatio = 0.7f;
                    highfRangeMaxMinRatio = 0.4f;


                    lowfOutputPowerRandomDown = 0.7f;   // 0~1    1이면 임팩트 없음

                    highfOutputPowerLimit = 0.85f;

                    lowfPowerUpStep = 0.8f;
                    // 0.030 * 1.8 = 0.054 per tick, so a low output falls from 1 to 0 in 19 ticks,
                    // while the up step of 0.8 climbs from 0 to 1 in two.
                    lowfPowerDownStep = 0.030f * stepScale;

                    highfPowerUpStep = 0.7f;
                    highfPowerDownStep = 0.4f * stepScale;
                    break;

                case GAME_SPORTS:  //Sports
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.22f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.32f;

                    lowfMinimumPeakRatio = 0.5f;
                    highfMinimumPeakRatio = 0.5f;

                    lowfRangeMaxRatio = 1.0f;
                    highfRangeMaxRatio = 1.0f;

                    lowfRangeMaxMinRatio = 0.8f;
                    highfRangeMaxMinRatio = 0.6f;



                    lowfOutputPowerRandomDown = 0.8f;   // 0~1    1이면 임팩트 없음


                    highfOutputPowerLimit = 0.7f;

                    lowfPowerUpStep = 0.7f;
                    lowfPowerDownStep = 0.023f * stepScale;

                    highfPowerUpStep = 0.5f;
                    highfPowerDownStep = 0.4f * stepScale;
                    break;

                case GAME_FPS:  //FPS
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.28f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.40f;

                    lowfMinimumPeakRatio = 0.3f;
                    highfMinimumPeakRatio = 0.4f;

                    lowfRangeMaxRatio = 0.9f;
                    highfRangeMaxRatio = 0.8f;

                    lowfRangeMaxMinRatio = 0.6f;
                    highfRangeMaxMinRatio = 0.4f;


                    lowfOutputPowerRandomDown = 0.9f;   // 0~1    1이면 임팩트 없음


                    highfOutputPowerLimit = 1.0f;

                    lowfPowerUpStep = 1.0f;
                    // FPS uses a down step of 0.9 after scaling, so its low output follows the
                    // mapped value almost tick for tick.
                    lowfPowerDownStep = 0.5f * stepScale;

                    highfPowerUpStep = 1.0f;
                    highfPowerDownStep = 0.5f * stepScale;
                    break;

                case GAME_CASUAL:  //Casual
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.35f + 0.20f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.35f + 0.32f;

                    lowfMinimumPeakRatio = 0.6f;
                    highfMinimumPeakRatio = 0.6f;

                    lowfRangeMaxRatio = 1.0f;
                    highfRangeMaxRatio = 0.9f;

                    lowfRangeMaxMinRatio = 0.7f;
                    highfRangeMaxMinRatio = 0.4f;


                    lowfOutputPowerRandomDown = 0.7f;   // 0~1    1이면 임팩트 없음

                    highfOutputPowerLimit = 0.55f;

                    lowfPowerUpStep = 0.35f;
                    lowfPowerDownStep = 0.030f * stepScale;

                    highfPowerUpStep = 0.4f;
                    highfPowerDownStep = 0.2f * stepScale;
                    break;

            }

        }

        /// <summary>
        /// The arrays need a row at currentLatency and at least 12 columns, because columns 0, 1
        /// and 8 to 11 are read.
        /// </summary>
        public void runGameMode(int currentLatency, float[,] delayedCombinedFFTOutData_L, float[,] delayedCombinedFFTOutData_R)
        {


            // Either change reloads the parameters; if both changed, setParameters runs twice with
            // the same result.
            if (MainWindow.userSetting.mainPower != beatPowerControl_pre)
            {
                setParameters();
            }

            if (MainWindow.userSetting.gameTheme != gameModeTheme_pre)
            {
                setParameters();
            }

            // Stored after the checks so the next tick compares against this tick's settings.
            beatPowerControl_pre = MainWindow.userSetting.mainPower;
            gameModeTheme_pre = MainWindow.userSetting.gameTheme;


            // The low band sums columns 0 and 1 of the selected row, and the high band sums
            // columns 8 to 11.
            lowfSignal_L = (delayedCombinedFFTOutData_L[currentLatency, 0] + delayedCombinedFFTOutData_L[currentLatency, 1]);
            highfSignal_L = (delayedCombinedFFTOutData_L[currentLatency, 8] + delayedCombinedFFTOutData_L[currentLatency, 9] + delayedCombinedFFTOutData_L[currentLatency, 10] + delayedCombinedFFTOutData_L[currentLatency, 11]);

            lowfSignal_R = (delayedCombinedFFTOutData_R[currentLatency, 0] + delayedCombinedFFTOutData_R[currentLatency, 1]);
            highfSignal_R = (delayedCombinedFFTOutData_R[currentLatency, 8] + delayedCombinedFFTOutData_R[currentLatency, 9] + delayedCombinedFFTOutData_R[currentLatency, 10] + delayedCombinedFFTOutData_R[currentLatency, 11]);



            float signal_temp;

            // The peak follows the louder channel, so both channels share one window.
            signal_temp = Math.Max(lowfSignal_L, lowfSignal_R);




            // A louder signal lifts the moving peak at once, but never above lowfPeakHighest.
            if (signal_temp > lowfMovingPeak)
            {
                lowfMovingPeak = signal_temp;

                if (lowfMovingPeak > lowfPeakHighest)
                {
                    lowfMovingPeak = lowfPeakHighest;
                }
            }

            //라이프치고 무빙피크 다운

            if (lowfMovingPeak > lowfPeakHighest * lowfMinimumPeakRatio)
            {
                // Decay runs only while the peak is above the floor, so the last step can leave it
                // slightly below the floor, where it stays until a louder signal.
                lowfMovingPeak -= lowfMovingPeak * lowfMovingPeakDownRatio;
            }

            // For example, a moving peak of 10,000 with RPG's 0.95 and 0.7 gives a window from
            // 6,650 to 9,500.
            lowfRangeMax = lowfMovingPeak * lowfRangeMaxRatio;
            lowfRangeMin = lowfRangeMax * lowfRangeMaxMinRatio;


            // Without stereo support the left channel is driven by the louder of the two channels.
            float tempOutputPower_L = lowfSignal_L;
            if (!MainWindow.userSetting.supportStereo)
            {
                tempOutputPower_L = signal_temp;
            }



            float outputPower_temp_L = 0;
            float outputPower_temp_R = 0;

            // A signal below rangeMin maps to 0, one at or above rangeMax maps to 1, and one in
            // between maps linearly, so 8,075 in the window above gives 0.5. A zero peak makes
            // both bounds 0 and takes the 1 branch, so the division never sees zero width.
            if (tempOutputPower_L >= lowfRangeMin)
            {
                if (tempOutputPower_L >= lowfRangeMax)
                {
                    outputPower_temp_L = 1;
                }
                else
                {
                    outputPower_temp_L = (tempOutputPower_L - lowfRangeMin) / (lowfRangeMax - lowfRangeMin);
                }
            }

            // The right side is mapped from its own signal even in mono; that value still feeds
            // lowfOutputPower_avg.
            if (lowfSignal_R >= lowfRangeMin)
            {
                if (lowfSignal_R >= lowfRangeMax)
                {
                    outputPower_temp_R = 1;
                }
                else
                {
                    outputPower_temp_R = (lowfSignal_R - lowfRangeMin) / (lowfRangeMax - lowfRangeMin);
                }
            }


            //beatPower 업과 다운

            if (outputPower_temp_L > lowfOutputPower_L)
            {
                // Moves by at most the up step when rising and the down step when falling;
                // Math.Min stops it at the target instead of overshooting.
                lowfOutputPower_L += Math.Min(lowfPowerUpStep, outputPower_temp_L - lowfOutputPower_L);
            }
            else
            {
                lowfOutputPower_L -= Math.Min(lowfPowerDownStep, lowfOutputPower_L - outputPower_temp_L);
            }


            if (outputPower_temp_R > lowfOutputPower_R)
            {
                lowfOutputPower_R += Math.Min(lowfPowerUpStep, outputPower_temp_R - lowfOutputPower_R);
            }
            else
            {
                lowfOutputPower_R -= Math.Min(lowfPowerDownStep, lowfOutputPower_R - outputPower_temp_R);
            }
            // Weights the louder low output by 0.1. A steady 1.0 lifts the average from 0 past 0.3
            // on the fourth tick (0.271, then 0.344).
            lowfOutputPower_avg = lowfOutputPower_avg * 0.9f + Math.Max(lowfOutputPower_L, lowfOutputPower_R) * 0.1f;



            //고 주파수 비트 

            signal_temp = Math.Max(highfSignal_L, highfSignal_R);


            // The high band repeats the low band's peak, window and slew logic with its own
            // constants, and it never substitutes the louder channel.
            if (signal_temp > highfMovingPeak)
            {
                highfMovingPeak = signal_temp;

                if (highfMovingPeak > highfPeakHighest)
                {
                    highfMovingPeak = highfPeakHighest;
                }

            }

            if (highfMovingPeak > highfPeakHighest * highfMinimumPeakRatio)
            {
                highfMovingPeak -= highfMovingPeak * highfMovingPeakDownRatio;
            }

            highfRangeMax = highfMovingPeak * highfRangeMaxRatio;
            highfRangeMin = highfRangeMax * highfRangeMaxMinRatio;



            outputPower_temp_L = 0;
            outputPower_temp_R = 0;

            if (highfSignal_L >= highfRangeMin)
            {
                if (highfSignal_L >= highfRangeMax)
                {
                    outputPower_temp_L = 1;
                }
                else
                {
                    outputPower_temp_L = (highfSignal_L - highfRangeMin) / (highfRangeMax - highfRangeMin);
                }
            }

            if (highfSignal_R >= highfRangeMin)
            {
                if (highfSignal_R >= highfRangeMax)
                {
                    outputPower_temp_R = 1;
                }
                else
                {
                    outputPower_temp_R = (highfSignal_R - highfRangeMin) / (highfRangeMax - highfRangeMin);
                }
            }


            if (outputPower_temp_L > highfOutputPower_L)
            {
                highfOutputPower_L += Math.Min(highfPowerUpStep, outputPower_temp_L - highfOutputPower_L);
            }
            else
            {
                highfOutputPower_L -= Math.Min(highfPowerDownStep, highfOutputPower_L - outputPower_temp_L);
            }

            if (outputPower_temp_R > highfOutputPower_R)
            {
                highfOutputPower_R += Math.Min(highfPowerUpStep, outputPower_temp_R - highfOutputPower_R);
            }
            else
            {
                highfOutputPower_R -= Math.Min(highfPowerDownStep, highfOutputPower_R - outputPower_temp_R);
            }





            float lowfOutputPower_OutL;
            float lowfOutputPower_OutR;
            float highfOutputPower_Out;


            // Thinning needs a 0 in the pattern and a busy low band (average above 0.3, output
            // above 0.4). With RPG, an output of 0.9 becomes 0.63.
            if (randomNum[cnt % 18] == 0 && lowfOutputPower_avg > 0.3f && lowfOutputPower_L > 0.4f)
            {
                lowfOutputPower_OutL = lowfOutputPower_L * lowfOutputPowerRandomDown;
            }
            else
            {
                lowfOutputPower_OutL = lowfOutputPower_L;
            }


            //오른쪽도 출력할껀지 말껀지 밀린 mainL링버퍼로 결정
            for (int i = 2; i > 0; i--)
            {
                // After the shift, index 1 holds the previous tick's left output and index 2 the
                // one before it.
                mainL_beat_power_delay[i] = mainL_beat_power_delay[i - 1];
            }
            // The value is stored after thinning, so the delayed copy carries the same reduction.
            mainL_beat_power_delay[0] = lowfOutputPower_OutL;


            // The right side reads the pattern three steps ahead. At cnt 2 the left reads index 2
            // (0, thinned), while the right reads index 5 (1, not thinned).
            if (randomNum[(cnt + 3) % 18] == 0 && lowfOutputPower_avg > 0.3f && lowfOutputPower_R > 0.4f)
            {
                lowfOutputPower_OutR = lowfOutputPower_R * lowfOutputPowerRandomDown;
            }
            else
            {
                lowfOutputPower_OutR = lowfOutputPower_R;
            }


            if (!MainWindow.userSetting.supportStereo)
            {
                // In mono the right output is the left output from one tick earlier, replacing the
                // value computed just above.
                lowfOutputPower_OutR = mainL_beat_power_delay[1];
            }


            // One sub value, taken from the louder high channel and capped at the theme limit.
            highfOutputPower_Out = Math.Min(highfOutputPowerLimit, Math.Max(highfOutputPower_L, highfOutputPower_R));


            // Right is passed first, matching formattingBeatData's parameter order.
            formattingBeatData(lowfOutputPower_OutR, lowfOutputPower_OutL, highfOutputPower_Out, false);


            // Debug trace of peaks, left signals and percent outputs, printed only when LOG_MODE
            // is 7.
            if (CycleDetection.LOG_MODE == 7)
            {
                Console.WriteLine(string.Format(" lowfPeakHighest:{0}  lowfMovingPeak:{1}    highfPeakHighest:{2}  highfMovingPeak:{3}   {4}   {5}    lowfBeatPower:{6}  highfBeatPower:{7}", (int)lowfPeakHighest, (int)lowfMovingPeak, (int)highfPeakHighest, (int)highfMovingPeak, (int)lowfSignal_L, (int)highfSignal_L, (int)(lowfOutputPower_OutR * 100), (int)(highfOutputPower_Out * 100)));
            }


            // Advanced last so that both pattern lookups in this tick used the same cnt.
            cnt++;

        }

        /// <summary>
        /// Nothing is sent while BluetoothLE.openingMode is set; otherwise the three powers become
        /// duty bytes in a 16-byte frame.
        /// </summary>
        private void formattingBeatData(float mainRPower, float mainLPower, float subPower, bool trail2)
        {
            if (BluetoothLE.openingMode)
            {
                return;
            }

            byte pwOn = onTime;

            byte subON = onTime;


            byte mainDuty_R = (byte)(100 * mainRPower * lowfBeatPowerScale);
            byte mainDuty_L = (byte)(100 * mainLPower * lowfBeatPowerScale);

            // The sub duty also scales by the user's subPower: 0.85 * 0.575 * 100 gives 48.
            byte subDuty = (byte)(subPower * highBeatPowerScale * MainWindow.userSetting.subPower);


            byte pwOff = 54;

            byte mainOFF_L = 54;

            byte subOFF_R = 54;

            // Index 3 holds subDuty, indices 6 and 12 hold mainDuty_L, and index 9 holds
            // mainDuty_R; onTime sits at 2, 5, 8 and 11, and 54 at 4, 7, 10 and 13.
            byte[] beatCommand = new byte[16]
            {
                        0x02,                   // low
                        0x00,                   // low
                        subON,
                        subDuty,
                        subOFF_R,
                        subON,
                        mainDuty_L,
                        mainOFF_L,
                        pwOn,
                        mainDuty_R,
                        pwOff,
                        subON,
                        mainDuty_L,
                        mainOFF_L,
                        0x00,
                        0x03                    // high
            };

            // A frame is sent to each device only when some duty exceeds 25; on quieter ticks
            // nothing goes out.
            if (mainDuty_R > 25 || mainDuty_L > 25 || subDuty > 25)
            {
                for (int index = 0; index < ble.devices.Count; index++)
                {
                    ble.sendBytes(beatCommand, ble.devices[index]);
                }
            }
        }

    }
}
