/*
 * Finds vibration devices by their advertised service, connects each one and keeps its write
 * characteristic, so that modes can send packets to every connected device. Every address is
 * claimed in handledAddresses when first heard, so the watcher's repeated reports of one device
 * start only one attempt. After the first device, each new one is connected only if the user
 * accepts a dialog. A disconnect removes the device and frees its address, so its next
 * advertisement connects it again. Status text goes out through statusChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using BravaVex.Util;
using BravaVex.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;

namespace BravaVex.Bluetooth
{
    /// <summary>
    /// Scans for vibration devices, connects each one found, and writes the modes' 16-byte packets
    /// to it. devices is changed only under its own lock, which MainWindow's loop holds while a
    /// mode sends.
    /// </summary>
    class BluetoothLE
    {
        // The device's UUIDs are in none of the sources. These are the Nordic UART Service and its
        // RX (write) characteristic, since the packets' 0x02 ... 0x03 framing is a serial protocol.
        public static readonly Guid serviceUuid = new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        public static readonly Guid writeCharacteristicUuid = new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");

        /// <summary>
        /// True while a device's connection is being opened; the modes send nothing meanwhile.
        /// </summary>
        public static bool openingMode = false;

        /// <summary>
        /// Holds only devices whose write characteristic was found; MainWindow's runTick locks this
        /// list while a mode sends.
        /// </summary>
        public List<BluetoothLEDevice> devices = new List<BluetoothLEDevice>();
        /// <summary>
        /// Always changed together with devices under the devices lock, so each listed device has
        /// its characteristic here.
        /// </summary>
        private Dictionary<BluetoothLEDevice, GattCharacteristic> writeCharacteristics = new Dictionary<BluetoothLEDevice, GattCharacteristic>();

        /// <summary>
        /// Addresses being connected, connected, or declined for this run.
        /// </summary>
        private HashSet<ulong> handledAddresses = new HashSet<ulong>();
        /// <summary>
        /// Stays null until startScan, which is why stopScan uses ?.
        /// </summary>
        private BluetoothLEAdvertisementWatcher watcher;

        /// <summary>
        /// Raised from startScan and from Bluetooth callbacks, so a handler that touches the UI
        /// must go through the dispatcher, as MainWindow's does.
        /// </summary>
        public event EventHandler<EventPublisherArgs> statusChanged;

        public void startScan()
        {
            watcher = new BluetoothLEAdvertisementWatcher();
            watcher.ScanningMode = BluetoothLEScanningMode.Active;
            // Only advertisements that list serviceUuid reach onAdvertisementReceived.
            watcher.AdvertisementFilter.Advertisement.ServiceUuids.Add(serviceUuid);
            watcher.Received += onAdvertisementReceived;
            watcher.Start();
            publishStatus("Searching for devices...");
        }

        public void stopScan()
        {
            watcher?.Stop();
        }

        private async void onAdvertisementReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            lock (handledAddresses)
            {
                // Add returns false for an address already present, which drops the watcher's
                // repeated reports of a device. The lock is needed because forgetAddress also
                // changes the set.
                if (!handledAddresses.Add(args.BluetoothAddress))
                    return;
            }

            // The first device connects without asking.
            if (devices.Count > 0)
            {
                // The dialog must be built on the UI thread. ShowDialog returns a nullable bool,
                // so closing the dialog without choosing counts as a no.
                bool connectAnother = await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MultyConnectionDialog dialog = new MultyConnectionDialog();
                    dialog.Owner = MainWindow.main;
                    return dialog.ShowDialog() == true;
                });
                // A declined address stays in handledAddresses, so that device is ignored for the
                // rest of the run.
                if (!connectAnother)
                    return;
            }

            await connect(args.BluetoothAddress);
        }

        private async Task connect(ulong address)
        {
            // Cleared in finally on every exit path, including the early return and an exception.
            openingMode = true;
            try
            {
                BluetoothLEDevice device = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
                GattCharacteristic characteristic = null;
                if (device != null)
                {
                    // Uncached reads the services from the device itself rather than from the
                    // system's cache.
                    GattDeviceServicesResult services = await device.GetGattServicesForUuidAsync(serviceUuid, BluetoothCacheMode.Uncached);
                    if (services.Status == GattCommunicationStatus.Success && services.Services.Count > 0)
                    {
                        GattCharacteristicsResult characteristics = await services.Services[0].GetCharacteristicsForUuidAsync(writeCharacteristicUuid, BluetoothCacheMode.Uncached);
                        if (characteristics.Status == GattCommunicationStatus.Success && characteristics.Characteristics.Count > 0)
                            characteristic = characteristics.Characteristics[0];
                    }
                }

                // This is null if the device, the service or the characteristic was not found.
                // Freeing the address lets a later advertisement retry.
                if (characteristic == null)
                {
                    device?.Dispose();
                    forgetAddress(address);
                    return;
                }

                device.ConnectionStatusChanged += onConnectionStatusChanged;
                // This is the lock runTick holds, so a mode never sees a device without its
                // characteristic.
                lock (devices)
                {
                    writeCharacteristics[device] = characteristic;
                    devices.Add(device);
                }
                publishStatus("Connected to " + device.Name);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Any failure frees the address for a retry.
                forgetAddress(address);
            }
            finally
            {
                openingMode = false;
            }
        }

        private void onConnectionStatusChanged(BluetoothLEDevice device, object args)
        {
            // Only a disconnect is handled; other status changes are ignored.
            if (device.ConnectionStatus != BluetoothConnectionStatus.Disconnected)
                return;

            lock (devices)
            {
                devices.Remove(device);
                writeCharacteristics.Remove(device);
            }
            // Seen again, it is connected again.
            forgetAddress(device.BluetoothAddress);
            publishStatus("Disconnected from " + device.Name);
            // Disposed last, because the line above still reads device.Name.
            device.Dispose();
        }

        private void forgetAddress(ulong address)
        {
            lock (handledAddresses)
            {
                handledAddresses.Remove(address);
            }
        }

        /// <summary>
        /// Writes one packet without response. A write to a device that has just gone is dropped.
        /// </summary>
        public async void sendBytes(byte[] data, BluetoothLEDevice device)
        {
            GattCharacteristic characteristic;
            lock (devices)
            {
                // C# allows no await inside a lock, so the characteristic is taken out under the
                // lock and written after it is released.
                if (!writeCharacteristics.TryGetValue(device, out characteristic))
                    return;
            }

            try
            {
                // The write does not ask the device for an acknowledgement.
                await characteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(data), GattWriteOption.WriteWithoutResponse);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void publishStatus(string message)
        {
            statusChanged?.Invoke(this, new EventPublisherArgs(message));
        }
    }
}
