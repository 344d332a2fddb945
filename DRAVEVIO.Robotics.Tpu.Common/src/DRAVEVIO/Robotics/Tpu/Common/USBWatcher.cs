/*
 * Keeps one WMI watcher per event type running for as long as any handler is subscribed. Subscribe
 * adds handlers to static multicast delegates and starts a watcher only where none exists.
 * Unsubscribe stops and disposes both watchers once both delegates are empty. The watchers forward
 * through lambdas that read the current delegate, so handlers added later are reached without a
 * restart.
 */
using System;
using System.Management;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// Reports volumes arriving and being removed, through WMI. Windows only.
    /// </summary>
    public static class USBWatcher
    {
        private const int _volumeArrival = 2;
        private const int _volumeRemoval = 3;
        private static ManagementEventWatcher _arrivalWatcher;
        private static ManagementEventWatcher _removalWatcher;
        private static EventHandler _usbDetected;
        private static EventArrivedEventHandler _usbRemoved;

        /// <summary>
        /// The watchers run while anyone is subscribed.
        /// </summary>
        public static void Subscribe(EventHandler usbDetected, EventArrivedEventHandler usbRemoved)
        {
            _usbDetected += usbDetected;
            _usbRemoved += usbRemoved;
            // ??= starts each watcher once, so later subscriptions only extend the delegate.
            _arrivalWatcher ??= StartWatcher(_volumeArrival, (sender, e) => _usbDetected?.Invoke(sender, e));
            _removalWatcher ??= StartWatcher(_volumeRemoval, (sender, e) => _usbRemoved?.Invoke(sender, e));
        }

        public static void Unsubscribe(EventHandler usbDetected, EventArrivedEventHandler usbRemoved)
        {
            _usbDetected -= usbDetected;
            _usbRemoved -= usbRemoved;
            if (_usbDetected != null || _usbRemoved != null)
                return;

            _arrivalWatcher?.Stop();
            _arrivalWatcher?.Dispose();
            _arrivalWatcher = null;
            _removalWatcher?.Stop();
            _removalWatcher?.Dispose();
            _removalWatcher = null;
        }

        private static ManagementEventWatcher StartWatcher(int eventType, EventArrivedEventHandler handler)
        {
            // Win32_VolumeChangeEvent reports any volume, not only USB drives, and the EventType
            // filter keeps only arrivals or only removals.
            var watcher = new ManagementEventWatcher(new WqlEventQuery($"SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = {eventType}"));
            watcher.EventArrived += handler;
            watcher.Start();
            return watcher;
        }
    }
}
