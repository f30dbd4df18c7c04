/*
 * Keeps an observable list of Bluetooth devices under the title Devices. Callers can clear the
 * list or find a device by its exact name.
 */
using System;
using System.Collections.ObjectModel;
using RalreLia.Models;

namespace RalreLia.ViewModels
{
    public class DevicesViewModel : BaseViewModel
    {
        public ObservableCollection<BluetoothDevice> btDevices { get; set; }

        public DevicesViewModel()
        {
            Title = "Devices";

            btDevices = new ObservableCollection<BluetoothDevice>();

        }

        public void ClearDevices()
        {
            btDevices.Clear();
        }

        /// <summary>
        /// Scans from the start and returns the index of the first device whose Name matches
        /// deviceName with a case-sensitive ordinal comparison. It returns -1 when no device
        /// matches, including when the list is empty.
        /// </summary>
        public int IndexOf(string deviceName)
        {
            for (int i = 0; i < btDevices.Count; i++)
            {
                if (btDevices[i].Name.Equals(deviceName))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
