/*
 * Holds one Bluetooth device as a SQLite row keyed by Id, with its connection state and details
 * such as firmware, load limit, serial number and calibration date. Both filled constructors set
 * Disconnected to the opposite of Connected. Setting Connected later leaves Disconnected
 * unchanged.
 */
using SQLite;

namespace RalreLia.Models
{
    public class BluetoothDevice
    {
        /// <summary>
        /// Id is the SQLite primary key, so each stored device needs its own Id.
        /// </summary>
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public int IdNumber { get; set; }
        public bool Connected { get; set; }
        public bool Disconnected { get; set; }
        public string Nickname { get; set; }
        public string Firmware { get; set; }
        public int LoadLimit { get; set; }
        public string SerialNumber { get; set; }
        public string CalibrationDate { get; set; }
        public BluetoothDevice() { }
        public BluetoothDevice(string name, string id, bool connected)
        {
            this.Name = name;
            this.Id = id;
            this.Connected = connected;
            this.Disconnected = !connected;
        }
        public BluetoothDevice(string name, string id, bool connected, string nickname, string firmware, int loadlimit, string serialnumber, string calDate)
        {
            this.Name = name;
            this.Id = id;
            this.Connected = connected;
            this.Disconnected = !connected;
            this.Nickname = nickname;
            this.Firmware = firmware;
            this.LoadLimit = loadlimit;
            this.SerialNumber = serialnumber;
            this.CalibrationDate = calDate;
        }
    }
}
