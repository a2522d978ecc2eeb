/*
 * Static helpers that ask Windows.Devices.Radios whether a Bluetooth radio exists and whether it
 * is on.
 */
using System;
using System.Threading.Tasks;

using Windows.Devices.Radios;
using System.Linq;
using System.Collections.Generic;

namespace BravaVex.Util
{
    class Util
    {
        public static bool Log_WaveformCapture = true;        
        public static async void makeDelay(int ms)
        {
            await Task.Delay(ms);
        }
        public static async Task<bool> GetBluetoothIsEnabledAsync()
        {
            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Only the first Bluetooth radio found is checked.
            Radio bluetooth = radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
            // Returns false when no Bluetooth radio exists or when its state is not On.
            return bluetooth != null && bluetooth.State == RadioState.On;
        }

        public static async Task<bool> GetBluetoothIsSupportedAsync()
        {
            IReadOnlyList<Radio> radios = await Radio.GetRadiosAsync();
            // Any Bluetooth radio that is present counts as supported, whatever its state.
            return radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth) != null;
        }


    }

   
}
