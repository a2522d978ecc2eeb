/*
 * Drives vibration for four movie themes from each tick's left and right FFT band levels, with
 * peak ceilings that adapt to the content. initMovieMode derives a record ceiling per band from
 * the stored movie sensitivities and starts the moving peaks at their floor, and setParameters
 * loads the theme constants. runMovieMode runs once per tick: louder signals raise the record and
 * working ceilings, each new record is written back as a sensitivity and saved, and the working
 * ceiling sinks slowly. The outputs are then mapped, slewed, thinned with a fixed pattern and sent
 * to each device by formattingBeatData. State persists in fields across calls, so ticks must come
 * in order.
 */
using System;
using BravaVex.Bluetooth;
using BravaVex.MusicCycleDetection;
using System.Windows;


namespace BravaVex.MovieModeClass
{
    class MovieMode
    {
        BluetoothLE ble;

        public const int MOVIE_ACTION = 0;
        public const int MOVIE_SCIFI = 1;
        public const int MOVIE_THRILLER = 2;
        public const int MOVIE_DRAMA = 3;

        /// <summary>
        /// The left side reads this pattern at cnt % 18 and the right at (cnt + 3) % 18; a 0 allows
        /// a strong low hit to be thinned.
        /// </summary>
        int[] randomNum = new int[18] { 1, 1, 0, 1, 0, 1, 1, 1, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1 };

        float stepScale;

        int beatPowerControl_pre;
        int movieModeTheme_pre;

        float lowfBeatPowerScale;
        float highBeatPowerScale;

        float lowfSignal_L;
        float lowfSignal_R;
        float highfSignal_L;
        float highfSignal_R;

        /// <summary>
        /// Records start from the sensitivities and only rise during a run, until initMovieMode
        /// rebuilds them; each rise is saved as a new sensitivity.
        /// </summary>
        float lowfPeakHighestRecord;
        float highfPeakHighestRecord;

        /// <summary>
        /// Working ceilings rise with the moving peak and sink every 33rd tick, never below
        /// minimumPeakHighestRatio of the record.
        /// </summary>
        float lowfPeakHighest;
        float highfPeakHighest;

        float lowfMovingPeak;
        float highfMovingPeak;

        /// <summary>
        /// 0.7: the working ceiling stops sinking once it is at or below 70% of the record.
        /// </summary>
        float minimumPeakHighestRatio;

        float lowfMinimumPeakRatio;
        float highfMinimumPeakRatio;

        /// <summary>
        /// Each sink step removes 0.00045 of the record, so going from the record to the 70% floor
        /// takes about 667 steps, roughly 22,000 ticks at one step per 33.
        /// </summary>
        float peakHighestDownRatio;

        /// <summary>
        /// These come to 0.0018 per tick for the low band and 0.0045 for the high band, so the high
        /// peak falls off faster.
        /// </summary>
        float lowfMovingPeakDownRatio;
        float highfMovingPeakDownRatio;

        float lowfRangeMaxRatio;
        float highfRangeMaxRatio;
        float lowfRangeMaxMinRatio;
        float highfRangeMaxMinRatio;


        float lowfRangeMax;
        float lowfRangeMin;

        float highfRangeMax;
        float highfRangeMin;

        float lowfOutputPower_L;
        float lowfOutputPower_R;
        float lowfOutputPowerRandomDown;


        float highfOutputPower_L;
        float highfOutputPower_R;
        float highfOutputPowerLimit;

        float lowfOutputPower_avg;

        float lowfPowerUpStep;
        float lowfPowerDownStep;

        float highfPowerUpStep;
        float highfPowerDownStep;

        byte onTime = 5;
        /// <summary>
        /// Indexes the pattern and gates the ceiling decay to multiples of 33.
        /// </summary>
        int cnt;

        float[] mainL_beat_power_delay = new float[3];




        /// <summary>
        /// The ratios are set before initMovieMode because it uses the minimum-peak ratios for the
        /// starting peaks and stepScale through setParameters.
        /// </summary>
        public MovieMode(BluetoothLE ble)
        {
            this.ble = ble;

            stepScale = 1.8f;

            minimumPeakHighestRatio = 0.7f;
            peakHighestDownRatio = 0.00025f * stepScale;

            lowfMinimumPeakRatio = 0.6f;
            highfMinimumPeakRatio = 0.6f;

            lowfMovingPeakDownRatio = 0.0010f * stepScale;
            highfMovingPeakDownRatio = 0.0025f * stepScale;

            initMovieMode();

        }

        ~MovieMode()
        { }
        /// <summary>
        /// Stores the defaults of 110 each, saves them and rebuilds the ceilings from them.
        /// </summary>
        public void resetMovieModeVibrationSensitivy()
        {
            setVibrationSensitivity();
            initMovieMode();
        }
        /// <summary>
        /// Also zeroes the shared MainWindow.timerCnt and the mono delay line.
        /// </summary>
        public void initMovieMode()
        {
            MainWindow.timerCnt = 0;

            for (int i = 0; i < 3; i++)
            {
                mainL_beat_power_delay[i] = 0;
            }


            // With the default of 110, low gives (55 + 20)^2.8 * 0.14, about 24,900, and high
            // gives (55 + 10)^2.8 * 0.04, about 4,770.
            lowfPeakHighestRecord = (float)(Math.Pow((MainWindow.userSetting.lowfVibrationSensitivity_movie / 2.0) + 20, 2.8) * 0.14);
            highfPeakHighestRecord = (float)(Math.Pow((MainWindow.userSetting.highfVibrationSensitivity_movie / 2.0) + 10, 2.8) * 0.04);

            lowfPeakHighest = lowfPeakHighestRecord;
            highfPeakHighest = highfPeakHighestRecord;
            // The moving peaks start at their 60% floor, so the first signals above it raise the
            // peaks directly.
            lowfMovingPeak = lowfPeakHighestRecord * lowfMinimumPeakRatio;
            highfMovingPeak = highfPeakHighestRecord * highfMinimumPeakRatio;
            lowfOutputPower_avg = 0;

            setParameters();

        }
        /// <summary>
        /// Only stores the values; initMovieMode must run afterwards for them to affect the
        /// ceilings.
        /// </summary>
        public void setVibrationSensitivity()
        {
            MainWindow.userSetting.lowfVibrationSensitivity_movie = 110;
            MainWindow.userSetting.highfVibrationSensitivity_movie = 110;
            MainWindow.saveUserSetting();
        }
        /// <summary>
        /// Keyed on movieTheme; the minimum-peak ratios are fixed in the constructor rather than
        /// per theme. A theme outside 0 to 3 leaves all parameters unchanged.
        /// </summary>
        private void setParameters()
        {
            int beatPowerControl = MainWindow.userSetting.mainPower;

            switch (MainWindow.userSetting.movieTheme)
            {
                case MOVIE_ACTION:  //Action
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.47f + 0.25f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.35f;

                    lowfRangeMaxRatio = 0.95f;
                    highfRangeMaxRatio = 0.85f;

                    lowfRangeMaxMinRatio = 0.7f;
                    highfRangeMaxMinRatio = 0.6f;


                    lowfOutputPowerRandomDown = 0.6f;   // 0~1    1이면 임팩트 없음


                    highfOutputPowerLimit = 0.8f;

                    lowfPowerUpStep = 1.0f;
                    lowfPowerDownStep = 0.027f * stepScale;

                    highfPowerUpStep = 0.7f;
                    highfPowerDownStep = 0.4f * stepScale;
                    break;

                case MOVIE_SCIFI:  //Sci-Fi
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.22f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.32f;

                    lowfRangeMaxRatio = 1.0f;
                    highfRangeMaxRatio = 0.95f;

                    lowfRangeMaxMinRatio = 0.7f;
                    highfRangeMaxMinRatio = 0.5f;


                    lowfOutputPowerRandomDown = 0.7f;   // 0~1    1이면 임팩트 없음

                    highfOutputPowerLimit = 0.7f;

                    lowfPowerUpStep = 0.4f;
                    lowfPowerDownStep = 0.023f * stepScale;

                    highfPowerUpStep = 0.5f;
                    highfPowerDownStep = 0.4f * stepScale;
                    break;

                case MOVIE_THRILLER:  //Thriller
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.28f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.45f + 0.40f;

                    lowfRangeMaxRatio = 0.9f;
                    highfRangeMaxRatio = 0.75f;

                    lowfRangeMaxMinRatio = 0.8f;
                    highfRangeMaxMinRatio = 0.7f;


                    lowfOutputPowerRandomDown = 0.6f;   // 0~1    1이면 임팩트 없음


                    highfOutputPowerLimit = 1.0f;

                    lowfPowerUpStep = 1.0f;
                    // 0.1 * 1.8 = 0.18 per tick, so a full low output dies away in 6 ticks.
                    lowfPowerDownStep = 0.1f * stepScale;

                    highfPowerUpStep = 1.0f;
                    highfPowerDownStep = 0.4f * stepScale;
                    break;

                case MOVIE_DRAMA:  //Drama
                    // Drama has the gentlest scales: at mainPower 50 they are 0.34 for the low
                    // band and 0.425 for the high band.
                    lowfBeatPowerScale = beatPowerControl * 0.01f * 0.32f + 0.18f;
                    highBeatPowerScale = beatPowerControl * 0.01f * 0.25f + 0.30f;

                    lowfRangeMaxRatio = 1.0f;
                    highfRangeMaxRatio = 0.8f;

                    lowfRangeMaxMinRatio = 0.8f;
                    highfRangeMaxMinRatio = 0.7f;


                    lowfOutputPowerRandomDown = 0.7f;   // 0~1    1이면 임팩트 없음

                    highfOutputPowerLimit = 0.55f;

                    lowfPowerUpStep = 0.3f;
                    lowfPowerDownStep = 0.027f * stepScale;

                    highfPowerUpStep = 0.4f;
                    highfPowerDownStep = 0.2f * stepScale;
                    break;

            }

        }


        /// <summary>
        /// Reads row currentLatency, columns 0, 1 and 8 to 11, from both arrays, so each needs at
        /// least 12 columns.
        /// </summary>
        public void runMovieMode(int currentLatency, float[,] delayedCombinedFFTOutData_L, float[,] delayedCombinedFFTOutData_R)
        {


            // One combined check reloads the theme parameters when either setting changed since
            // the last tick.
            if (MainWindow.userSetting.mainPower != beatPowerControl_pre || MainWindow.userSetting.movieTheme != movieModeTheme_pre)
            {
                setParameters();
            }

            beatPowerControl_pre = MainWindow.userSetting.mainPower;
            movieModeTheme_pre = MainWindow.userSetting.movieTheme;


            lowfSignal_L = (delayedCombinedFFTOutData_L[currentLatency, 0] + delayedCombinedFFTOutData_L[currentLatency, 1]);
            highfSignal_L = (delayedCombinedFFTOutData_L[currentLatency, 8] + delayedCombinedFFTOutData_L[currentLatency, 9] + delayedCombinedFFTOutData_L[currentLatency, 10] + delayedCombinedFFTOutData_L[currentLatency, 11]);

            lowfSignal_R = (delayedCombinedFFTOutData_R[currentLatency, 0] + delayedCombinedFFTOutData_R[currentLatency, 1]);
            highfSignal_R = (delayedCombinedFFTOutData_R[currentLatency, 8] + delayedCombinedFFTOutData_R[currentLatency, 9] + delayedCombinedFFTOutData_R[currentLatency, 10] + delayedCombinedFFTOutData_R[currentLatency, 11]);



            float signal_temp;

            signal_temp = Math.Max(lowfSignal_L, lowfSignal_R);


            //라이프치고 무빙피크 다운

            if (signal_temp > lowfMovingPeak)
            {
                // Unlike a fixed ceiling, nothing clamps the rise here; instead the record and the
                // working ceiling can be pushed up below.
                lowfMovingPeak = signal_temp;

                if (lowfMovingPeak > lowfPeakHighestRecord)
                {
                    // A new record inverts the init formula (the exponent 0.3571 undoes 2.8), caps
                    // the result at 200 and saves it. A record near the default 24,900 comes back
                    // as 109, because 0.3571 is just under 1/2.8 and the int cast truncates 109.9.
                    lowfPeakHighestRecord = lowfMovingPeak;

                    MainWindow.userSetting.lowfVibrationSensitivity_movie = (int)(2 * (Math.Pow(lowfPeakHighestRecord / 0.14, 0.3571) - 20));
                    if (MainWindow.userSetting.lowfVibrationSensitivity_movie > 200)
                    {
                        MainWindow.userSetting.lowfVibrationSensitivity_movie = 200;
                    }
                    MainWindow.saveUserSetting();
                }


                // The working ceiling follows the moving peak upward.
                if (lowfMovingPeak > lowfPeakHighest)
                {
                    lowfPeakHighest = lowfMovingPeak;
                }
            }

            // Every 33rd tick the working ceiling drops by a fixed slice of the record, about 11.2
            // for a record of 24,900, until it reaches 70% of the record.
            if (cnt % 33 == 0 && lowfPeakHighest > lowfPeakHighestRecord * minimumPeakHighestRatio)
            {
                lowfPeakHighest -= lowfPeakHighestRecord * peakHighestDownRatio;
            }

            // The floor is 60% of the working ceiling, so the floor itself drops as the ceiling
            // sinks.
            if (lowfMovingPeak > lowfPeakHighest * lowfMinimumPeakRatio)
            {
                lowfMovingPeak -= lowfMovingPeak * lowfMovingPeakDownRatio;
            }

            // For example, a peak of 10,000 with Action's 0.95 and 0.7 gives a window from 6,650
            // to 9,500, and a signal of 8,075 maps to 0.5.
            lowfRangeMax = lowfMovingPeak * lowfRangeMaxRatio;
            lowfRangeMin = lowfRangeMax * lowfRangeMaxMinRatio;


            // Without stereo support the left channel uses the louder channel's signal.
            float tempOutputPower_L = lowfSignal_L;
            if (!MainWindow.userSetting.supportStereo)
            {
                tempOutputPower_L = signal_temp;
            }



            float outputPower_temp_L = 0;
            float outputPower_temp_R = 0;

            // A signal below rangeMin maps to 0, at or above rangeMax to 1, and linearly in
            // between; a zero peak makes both bounds 0, so the division is skipped.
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
                // Moves toward the mapped value by at most the theme step per tick; Math.Min
                // prevents overshoot.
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
            // Smoothed louder low output; it must exceed 0.3 before any thinning happens.
            lowfOutputPower_avg = lowfOutputPower_avg * 0.9f + Math.Max(lowfOutputPower_L, lowfOutputPower_R) * 0.1f;



            //고 주파수 비트 

            signal_temp = Math.Max(highfSignal_L, highfSignal_R);




            if (signal_temp > highfMovingPeak)
            {
                // The high band mirrors the low band, except that its record is tied to the low
                // record.
                highfMovingPeak = signal_temp;

                float highfPeakHighestRecord_pre = highfPeakHighestRecord;
                if (highfMovingPeak > highfPeakHighestRecord)
                {
                    highfPeakHighestRecord = highfMovingPeak;

                    // The high record may not exceed 35% of the low record, but is never lowered
                    // below its previous value; when it is capped, the moving peak is pulled down
                    // to it. With a low record of 24,900 the cap is about 8,700, so a high peak of
                    // 10,000 over a record of 4,770 sets both to about 8,700.
                    if (highfPeakHighestRecord > lowfPeakHighestRecord * 0.35f)
                    {
                        highfPeakHighestRecord = lowfPeakHighestRecord * 0.35f;

                        if (highfPeakHighestRecord < highfPeakHighestRecord_pre)
                        {
                            highfPeakHighestRecord = highfPeakHighestRecord_pre;
                        }
                        highfMovingPeak = highfPeakHighestRecord;
                    }

                    // Inverse of the high init formula, capped at 200; a record of about 8,700
                    // gives 141.
                    MainWindow.userSetting.highfVibrationSensitivity_movie = (int)(2 * (Math.Pow(highfPeakHighestRecord / 0.04, 0.3571) - 10));
                    if (MainWindow.userSetting.highfVibrationSensitivity_movie > 200)
                    {
                        MainWindow.userSetting.highfVibrationSensitivity_movie = 200;
                    }

                    MainWindow.saveUserSetting();
                }


                if (highfMovingPeak > highfPeakHighest)
                {
                    highfPeakHighest = highfMovingPeak;
                }
            }
            // Same 33-tick sinking as the low band, measured against the high record.
            if (cnt % 33 == 0 && highfPeakHighest > highfPeakHighestRecord * minimumPeakHighestRatio)
            {
                highfPeakHighest -= highfPeakHighestRecord * peakHighestDownRatio;
            }

            // The high moving peak loses 0.45% per tick toward 60% of the working ceiling.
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



            //랜덤 생성

            float lowfOutputPower_OutL;
            float lowfOutputPower_OutR;
            float highfOutputPower_Out;


            // Thinning needs a 0 in the pattern and a busy low band (average above 0.3, output
            // above 0.4). With Action's 0.6, an output of 0.9 becomes 0.54.
            if (randomNum[cnt % 18] == 0 && lowfOutputPower_avg > 0.3f && lowfOutputPower_L > 0.4f)
            {
                lowfOutputPower_OutL = lowfOutputPower_L * lowfOutputPowerRandomDown;
            }
            else
            {
                lowfOutputPower_OutL = lowfOutputPower_L;
            }

            //오른쪽도 출력할껀지 말껀지 2틱 밀린 mainL링버퍼로 결정
            for (int i = 2; i > 0; i--)
            {
                // After the shift, index 0 is this tick's left output, index 1 the previous tick's
                // and index 2 the one before.
                mainL_beat_power_delay[i] = mainL_beat_power_delay[i - 1];
            }
            mainL_beat_power_delay[0] = lowfOutputPower_OutL;


            // The right side reads three steps later: at cnt 4 the left reads index 4 (0), while
            // the right reads index 7 (1).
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
                // In mono the right output is the left output from two ticks earlier, replacing
                // the value computed above.
                lowfOutputPower_OutR = mainL_beat_power_delay[2];
            }


            // One sub value, taken from the louder high channel and capped by the theme limit.
            highfOutputPower_Out = Math.Min(highfOutputPowerLimit, Math.Max(highfOutputPower_L, highfOutputPower_R));


            // Right comes first to match formattingBeatData's parameter order.
            formattingBeatData(lowfOutputPower_OutR, lowfOutputPower_OutL, highfOutputPower_Out, false);


            // Traced only when LOG_MODE is 7 and a low output exceeds 0.1; the first field is this
            // tick's pattern entry.
            if (CycleDetection.LOG_MODE == 7)
            {
                if (lowfOutputPower_L > 0.1f || lowfOutputPower_R > 0.1f)
                {
                    Console.WriteLine(string.Format("{0}  lowfPeakHighest:{1}  lowfMovingPeak:{2}    highfPeakHighest:{3}  highfMovingPeak:{4}   {5}   {6}    lowfBeatPower:{7}  highfBeatPower:{8}", randomNum[cnt % 18], (int)lowfPeakHighest, (int)lowfMovingPeak, (int)highfPeakHighest, (int)highfMovingPeak, (int)lowfSignal_L, (int)highfSignal_L, (int)(lowfOutputPower_OutL * 100), (int)(highfOutputPower_Out * 100)));
                }
            }


            // Incremented last so that the pattern lookups and the 33-tick gates of this call used
            // the same cnt.
            cnt++;

        }


        /// <summary>
        /// Nothing is sent while BluetoothLE.openingMode is set; otherwise the powers become duty
        /// bytes in a 16-byte frame for each device in ble.devices.
        /// </summary>
        private void formattingBeatData(float mainRPower, float mainLPower, float subPower, bool trail2)
        {
            if (BluetoothLE.openingMode)
            {
                return;
            }

            byte pwOn = onTime;

            byte subON = onTime;


            // Computes 100 * power * scale, truncated by the byte cast; power 1 under Drama at
            // mainPower 50 (scale 0.34) gives 34.
            byte mainDuty_R = (byte)(100 * mainRPower * lowfBeatPowerScale);
            byte mainDuty_L = (byte)(100 * mainLPower * lowfBeatPowerScale);

            // The sub duty also scales by the user's subPower setting.
            byte subDuty = (byte)(subPower * highBeatPowerScale * MainWindow.userSetting.subPower);


            byte pwOff = 54;

            byte mainOFF_L = 54;

            byte subOFF_R = 54;

            // Index 3 holds subDuty, indices 6 and 12 hold mainDuty_L, and index 9 holds
            // mainDuty_R; onTime fills 2, 5, 8 and 11, and 54 fills 4, 7, 10 and 13.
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

            // A frame goes out only when some duty exceeds 25, and every sent frame's duties are
            // also printed to the console.
            if (mainDuty_R > 25 || mainDuty_L > 25 || subDuty > 25)
            {
                Console.WriteLine(string.Format(" S_duty:{0}  L_duty:{1}  R_duty:{2} ", subDuty, mainDuty_L, mainDuty_R));
                for (int index = 0; index < ble.devices.Count; index++)
                {
                    ble.sendBytes(beatCommand, ble.devices[index]);
                }
            }

        }


    }
}
