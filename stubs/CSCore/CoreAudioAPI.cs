// Replacement for the CSCore package, which is not served here: the device enumerator and its
// default-device notification, handed on to NAudio's MMDeviceEnumerator.
using System;
using NAudio.CoreAudioApi.Interfaces;

namespace CSCore.CoreAudioAPI
{
    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    public class MMDevice
    {
        internal readonly NAudio.CoreAudioApi.MMDevice device;

        internal MMDevice(NAudio.CoreAudioApi.MMDevice device)
        {
            this.device = device;
        }

        public string FriendlyName
        {
            get { return device.FriendlyName; }
        }
    }

    public class DefaultDeviceChangedEventArgs : EventArgs
    {
        public DefaultDeviceChangedEventArgs(Role role)
        {
            Role = role;
        }

        public Role Role { get; private set; }
    }

    /// <summary>
    /// Raises DefaultDeviceChanged, on a thread of the audio service, whenever Windows picks a new
    /// default device for a role.
    /// </summary>
    public class MMDeviceEnumerator : IMMNotificationClient
    {
        // Kept for the life of this object, which it registers, so that Windows can call back.
        private readonly NAudio.CoreAudioApi.MMDeviceEnumerator enumerator;

        public event EventHandler<DefaultDeviceChangedEventArgs> DefaultDeviceChanged;

        public MMDeviceEnumerator()
        {
            enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            enumerator.RegisterEndpointNotificationCallback(this);
        }

        void IMMNotificationClient.OnDefaultDeviceChanged(NAudio.CoreAudioApi.DataFlow flow, NAudio.CoreAudioApi.Role role, string defaultDeviceId)
        {
            DefaultDeviceChanged?.Invoke(this, new DefaultDeviceChangedEventArgs((Role)(int)role));
        }

        void IMMNotificationClient.OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState)
        {
        }

        void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId)
        {
        }

        void IMMNotificationClient.OnDeviceRemoved(string deviceId)
        {
        }

        void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, NAudio.CoreAudioApi.PropertyKey key)
        {
        }
    }
}
