/*
 * Wraps one on-device SQLite connection that holds conductors, sag-tension rows, Bluetooth devices
 * and saved sag-tension records, together with a web client built from the API URL setting.
 * UpdateLocalDatabase compares server hashes with the hashes kept in settings. For each table
 * whose hash differs, it reloads that table inside a transaction. The sag-tension reload reads the
 * local conductor rows, so it runs after the conductor reload. The other methods run raw SQL, or
 * insert and update single rows keyed by Id. On a fresh file, CreateLocalDatabase must run first,
 * or queries fail on missing tables. Progress-bar changes are posted to the main thread, because
 * Xamarin.Forms views must be changed there.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using RalreLia.Views;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace RalreLia.Models
{
    public class DatabaseCommands
    {
        private SQLiteConnection connection;  //Database connection, Database is  created in constructors below

        private string localDatabaseName = "LocalSagTables.db"; //Name of the database file stored on device

        /// <summary>
        /// Built once per instance from the API URL setting as it stands at that moment; a later
        /// change to the setting reaches only new instances.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart(new Uri(RalreLia.Helpers.Settings.API_URLSettings));

        public DatabaseCommands()
        {
            // The path comes from the platform's IFileHelper, registered with DependencyService.
            string path = DependencyService.Get<IFileHelper>().GetLocalDBFilePath(localDatabaseName);
            connection = new SQLiteConnection(path, true);




        }


        public void Close()
        {
            connection.Close();
        }

        /// <summary>
        /// BeginTransaction, Commit and Rollback pass straight to the single connection, so a
        /// transaction begun here covers every other call on this instance until Commit or
        /// Rollback.
        /// </summary>
        public void BeginTransaction()
        {
            connection.BeginTransaction();
        }

        public void Commit()
        {
            connection.Commit();
        }

        public void Rollback()
        {
            connection.Rollback();
        }




        public void CreateLocalDatabase()

        {
            // Each CreateTable makes its table from the class's mapped properties if it is
            // missing. Any exception is swallowed, so tables created before a failure stay, and
            // the rest are absent with no sign to the caller.
            try
            {

                connection.CreateTable<Conductor>();
                connection.CreateTable<Sag_Tension>();
                connection.CreateTable<BluetoothDevice>();
                connection.CreateTable<SagTensionRecord>();




            }
            catch (Exception ex)
            {
            }

        }
        /**************************************************************************/

        public List<Conductor> ExecuteSqlStatementOnConductor(string sql)
        {
            // Runs the SQL text exactly as given and maps result columns onto properties by name.
            // A DELETE returns an empty list, which is how the update methods below use these
            // helpers. Callers build the text themselves.
            return connection.Query<Conductor>(sql);
        }
        /**************************************************************************/

        public List<Sag_Tension> ExecuteSqlStatementOnSagTension(string sql)
        {
            return connection.Query<Sag_Tension>(sql);
        }

        /**************************************************************************/

        public List<BluetoothDevice> ExecuteSqlStatementOnBluetoothDevice(string sql)
        {
            return connection.Query<BluetoothDevice>(sql);
        }

        /**************************************************************************/

        public List<SagTensionRecord> ExecuteSqlStatementOnSagTensionRecord(string sql)
        {
            return connection.Query<SagTensionRecord>(sql);
        }

        /**************************************************************************/
        /*  Methods to compare and update the local SQLlite DB for the App-PHASE   */
        /**************************************************************************/
        public async Task<bool> UpdateLocalDatabase(ProgressBar progressBar)
        {
            // Ends true if either hash differed, that is, if a reload ran.
            bool updateNeeded = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.Progress = 0.0;
            });

            // A failed permission check or hash call reaches the caller, as a failed sag-tension
            // hash call below does, so no reload runs on a hash that was never read.
            string serverConductorHash = "";

            try
            {


                // The when-in-use location permission is only checked here, never requested;
                // without it, the hash is read without a position.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);


                if (status == PermissionStatus.Granted) // Success!
                {
                    bool tryLocation = true;
                    // Each failed location attempt multiplies the timeout by ten, 100 ms, then 1
                    // s, then 10 s. Without a position after that, the hash is read without one.
                    int timeTry = 100;
                    while (tryLocation)
                    {
                        try
                        {
                            IGeolocator locator = CrossGeolocator.Current;
                            var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(timeTry));
                            tryLocation = false;

                            // Sends latitude and longitude along with the company, device id and
                            // version; the fallback calls send the same three values without a
                            // position.
                            serverConductorHash = client.DotNetConfigTable.GetConductorHashByte(RalreLia.Helpers.Settings.CompanyNameSettings,App.UUID, RalreLia.Helpers.Settings.VersionSettings, position.Latitude, position.Longitude);

                        }
                        catch (Exception ex) when (tryLocation)
                        {
                            // Only a failed location attempt lands here; a failed hash call after a
                            // position was read passes on.
                            timeTry *= 10;
                            // Starting from 100, a failure at 100 ms gives 1000, a failure at 1 s
                            // gives 10000 (not over the limit), and a failure at 10 s gives
                            // 100000. So three attempts are made in all, with at most about 11.1 s
                            // of timeouts.
                            if (timeTry > 10000)
                            {
                                tryLocation = false;
                                serverConductorHash = client.DotNetConfigTable.GetConductorHashByte(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, RalreLia.Helpers.Settings.VersionSettings);
                            }
                        }
                    }
                }
                else // Get Conductor Hash without location
                {
                    serverConductorHash = client.DotNetConfigTable.GetConductorHashByte(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, RalreLia.Helpers.Settings.VersionSettings);
                }

            }
            catch
            {
                throw;
            }



            // Conductors are replaced before the new hash is stored, so if the reload throws, the
            // old hash stays and the next run tries again. The reload is one transaction, so a
            // failed download rolls the local rows back.
            if (!RalreLia.Helpers.Settings.ConductorHashByteSettings.Equals(serverConductorHash))
            {
                updateNeeded = true;
                connection.RunInTransaction(() => UpdateConductors(progressBar));
                RalreLia.Helpers.Settings.ConductorHashByteSettings = serverConductorHash;
            }




            // This hash is read even when the conductor hash matched, so the sag-tension table can
            // reload on its own. The call sits outside the try above and takes no location or
            // version; if it throws, the exception reaches the caller before any sag-tension row
            // changes.
            string serverSagTensionHash = client.DotNetConfigTable.GetSagTensionHashByte(RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID);
            if (!RalreLia.Helpers.Settings.SagTensionHashByteSettings.Equals(serverSagTensionHash))
            {
                updateNeeded = true;
                // Runs after the conductor refresh, because it walks the conductor rows now in the
                // local table; like that refresh it is one transaction.
                connection.RunInTransaction(() => UpdateSagTension(progressBar));
                RalreLia.Helpers.Settings.SagTensionHashByteSettings = serverSagTensionHash;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Set to full at the end, whether or not anything was reloaded.
                progressBar.Progress = 1.0;
            });

            return updateNeeded;
        }
        /**************************************************************************/

        public void UpdateConductors(ProgressBar progressBar)
        {
            // Only rows with a positive Reference are removed, so a row at zero or below survives
            // the reload.
            string sql = "Delete From Conductor Where Reference > 0";


            ExecuteSqlStatementOnConductor(sql);

            // The whole server list for the current company and device id comes back in one call.
            IList<Conductor> externalConductors = DotNetConductorsExtensions.GetConductors(client.DotNetConductors, RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID);
            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.ProgressTo(.25, 100, Easing.CubicInOut);
            });

            // Server rows are inserted as they arrive. A Reference already in the table breaks the
            // primary key and throws, and RunInTransaction then rolls back the whole reload.
            connection.InsertAll(externalConductors, true);
            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.ProgressTo(.25, 100, Easing.CubicInOut);
            });


        }
        /**************************************************************************/

        public void UpdateSagTension(ProgressBar progressBar)
        {
            // Rows for every positive conductor reference are cleared first. For such a conductor,
            // the local list in the loop below is therefore empty, and the count check sends it to
            // reinsertion whenever its server list is non-empty. Only conductors at zero or below
            // are compared row by row.
            string sqlDeleteExisting = "Delete From Sag_Tension Where ConductorReference > 0";


            ExecuteSqlStatementOnSagTension(sqlDeleteExisting);

            string sql = "Select * From Conductor";  // Checks each conductor
            IList<Conductor> localConductors = ExecuteSqlStatementOnConductor(sql);
            // Spreads 70% of the bar across the conductors; for example, 35 conductors give 0.02
            // per step. With no conductors the loop never runs, so the infinite quotient is never
            // used.
            double progressDivided = .7 / localConductors.Count;


            foreach (var conductor in localConductors)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    progressBar.ProgressTo(progressBar.Progress + progressDivided, 100, Easing.CubicInOut);
                });
                string localSql = "Select * from Sag_Tension Where ConductorReference = " + conductor.Reference.ToString();
                IList<Sag_Tension> localSagTension = ExecuteSqlStatementOnSagTension(localSql);
                // The float Reference is truncated for the server call; for example, 12.7 asks for
                // conductor 12.
                IList<Sag_Tension> externalSagTension = DotNetSagTensionExtensions.GetSagTensionByConductorId(client.DotNetSagTension, RalreLia.Helpers.Settings.CompanyNameSettings, App.UUID, (int)conductor.Reference);
                bool updateConductor = false;
                // Different counts count as a change without any comparison of contents.
                if (localSagTension.Count != externalSagTension.Count)
                {
                    updateConductor = true;
                }
                else
                {
                    string compareLocal = "";
                    string compareExternal = "";

                    // Rows are paired by position, so the same rows in another order build
                    // different text and count as changed. The text comes from each Sag_Tension's
                    // ToString.
                    for (int i = 0; i < localSagTension.Count; i++)
                    {
                        compareLocal = compareLocal + localSagTension[i].ToString();
                        compareExternal = compareExternal + externalSagTension[i].ToString();
                    }
                    // Comparing the two MD5 strings agrees with comparing the two texts, except on
                    // an MD5 collision or on characters outside ASCII (see ComputeHash).
                    string localSagTensionHash = ComputeHash(compareLocal);
                    string dataSagTensionHash = ComputeHash(compareExternal);
                    if (localSagTensionHash != dataSagTensionHash)
                    {
                        updateConductor = true;
                    }
                }

                if (updateConductor)
                {
                    // Only this conductor's rows are replaced, and all of its server rows are
                    // inserted; conductors judged unchanged keep their rows.
                    string sqlDeleteConductorRows = "Delete from Sag_Tension Where ConductorReference = " + conductor.Reference.ToString();

                    ExecuteSqlStatementOnSagTension(sqlDeleteConductorRows);

                    connection.InsertAll(externalSagTension, true);
                }
            }
        }
        /**************************************************************************/

        public static string ComputeHash(string hashString)
        {
            //convert string to bytes and hash   

            using (var hash = System.Security.Cryptography.MD5.Create())
            {
                // Encoding.ASCII writes '?' for any character outside ASCII, so texts that differ
                // only there hash the same.
                var data = hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(hashString));
                StringBuilder result = new StringBuilder(data.Length * 2);
                // Two lower-case hex digits per byte. MD5's 16 bytes give 32 digits, so with the
                // prefix every result is 34 characters long.
                foreach (byte value in data)
                    result.Append(value.ToString("x2"));
                return "0x" + result.ToString();
            }
        }
        /**************************************************************************/

        public string ConvertByteArrayToString(byte[] bytes, bool upperCase)
        {
            // For example, bytes 0x0A and 0xFF give 0x0aff, or 0x0AFF when upperCase is true; an
            // empty array gives just 0x.
            StringBuilder result = new StringBuilder(bytes.Length * 2);

            for (int i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

            return ("0x" + result.ToString());
        }
        /**************************************************************************/

        public void AddDevice(BluetoothDevice device)
        {
            connection.Insert(device);
        }

        public void SaveDevice(BluetoothDevice device)
        {
            // Whether a device is already saved is decided by Id alone.
            if (!HasBluetoothDeviceBeenSaved(device))
            {
                AddDevice(device);
                return;
            }
            // An existing device is updated only when no transaction is open on this connection;
            // inside one, the call changes nothing and raises nothing.
            if (!connection.IsInTransaction)
            {
                connection.Update(device);
            }
        }

        public void ClearDevices()
        {
            // Removes every saved device, with no condition.
            string sql = "Delete From BluetoothDevice";
            ExecuteSqlStatementOnBluetoothDevice(sql);
        }

        public bool HasBluetoothDeviceBeenSaved(BluetoothDevice device)
        {
            string sql = "Select * from BluetoothDevice Where Id = ?";
            // Id is passed as a bound parameter rather than pasted into the SQL text.
            if (connection.Query<BluetoothDevice>(sql, device.Id).Count > 0)
            {
                return true;
            }
            return false;
        }

        public BluetoothDevice FindDevice(string deviceName, string id)
        {
            // The placeholder carries the given name and id plus fixed defaults. When a row with
            // that Id is stored, the stored row is returned instead, and the passed name is
            // ignored. An unsaved placeholder is returned without being inserted.
            BluetoothDevice foundDevice = new BluetoothDevice(deviceName, id, false, "Primary Phase A", "", 0, "", "");
            if (HasBluetoothDeviceBeenSaved(foundDevice))
            {
                string sql = "Select * from BluetoothDevice Where Id = ?";

                return connection.Query<BluetoothDevice>(sql, foundDevice.Id)[0];
            }
            return foundDevice;
        }

        public static string ParseApostrophe(string value)
        {
            // Returns everything after the first apostrophe and keeps later ones: "a'b'c" splits
            // into a, b and c and gives b'c, while "x'y" gives y. Text with no apostrophe comes
            // back unchanged, and a null value throws on Split.
            string[] sections = value.Split('\'');
            string result = "";
            if (sections.Length < 2)
            {
                return value;
            }
            for (int i = 1; i < sections.Length - 1; i++)
            {
                result = result + sections[i] + "'";
            }
            result = result + sections[sections.Length - 1];
            return result;

        }
        /**************************************************************************/

        public bool HasSagTensionRecordBeenSaved(SagTensionRecord record)
        {
            // Uses the same Id check as for devices. SaveSagTensionRecord below inserts when this
            // returns false and updates otherwise, and unlike SaveDevice it makes no transaction
            // check.
            string sql = "Select * from SagTensionRecord Where ID = ?";
            if (connection.Query<SagTensionRecord>(sql, record.ID).Count > 0)
            {
                return true;
            }
            return false;
        }

        public void SaveSagTensionRecord(SagTensionRecord record)
        {
            if (!HasSagTensionRecordBeenSaved(record))
            {
                AddSagTensionRecord(record);
                return;
            }

            connection.Update(record);

        }
        /**************************************************************************/

        public void AddSagTensionRecord(SagTensionRecord record)
        {
            connection.Insert(record);


        }
        /**************************************************************************/

        public void ClearSagTensionRecords()
        {
            string sql = "Delete From SagTensionRecord";
            ExecuteSqlStatementOnSagTensionRecord(sql);
        }
        /**************************************************************************/

        public bool CheckStandards(int standardsCode)
        {
            // True when at least one sag-tension row carries this standard code.
            string sql = "Select * From Sag_Tension Where Standard = " + standardsCode.ToString();
            if (ExecuteSqlStatementOnSagTension(sql).Count > 0)
            {
                return true;
            }
            return false;
        }

        public List<float> GetConductorRefsUsingStandard(int standardsCode)
        {
            // The distinct rows land in Sag_Tension objects with only ConductorReference filled;
            // other properties keep their defaults. The result is ascending, with one entry per
            // conductor.
            string sql = "Select Distinct ConductorReference from Sag_Tension Where Standard = " + standardsCode.ToString() + " Order by ConductorReference";
            IList<Sag_Tension> dtos = ExecuteSqlStatementOnSagTension(sql);
            List<float> refs = new List<float>();
            for (int i = 0; i < dtos.Count; i++)
            {
                refs.Add((dtos[i]).ConductorReference);
            }
            return refs;
        }
    }
}
