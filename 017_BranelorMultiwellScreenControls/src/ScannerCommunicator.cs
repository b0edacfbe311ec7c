using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;

using Newtonsoft.Json.Linq;

namespace Branelor.Multiwell.ScreenControls
{
    public class ScannerCommunicator
    {

#if DEBUG
        public bool LoggingEnabled = true;
#else
        public bool LoggingEnabled = false;
#endif
        /// <summary>
        /// All received messages are routed through <see cref="ScannerCommunicator.Callback"/>
        /// </summary>
        /// <param name="message"></param>
        public delegate void Callback(string message);
        #region DllImports

        private static class ScannerBleC
        {
            public const string LibPath = "./scanner_ble_x86_64-pc-windows-gnu.dll";
            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_init")]
            public static extern int
                inateck_scanner_ble_init(Callback callback); /* register callback function for scanning */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_destroy")]
            public static extern int inateck_scanner_ble_destroy(); /* delete scanning of data */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_start_scan")]
            public static extern int inateck_scanner_ble_start_scan(); /* start bluetooth scanning of devices */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_stop_scan")]
            public static extern int inateck_scanner_ble_stop_scan(); /* stop bluetooth scanning of devices */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_get_devices")]
            public static extern string inateck_scanner_ble_get_devices(); /* get scanned bluetooth devices */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_connect")]
            public static extern string inateck_scanner_ble_connect(
                [MarshalAs(UnmanagedType.LPStr)]
                string mac,
                Callback callback); /* connection scanner */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_auth")]
            public static extern int inateck_scanner_ble_auth([MarshalAs(UnmanagedType.LPStr)] string mac);

            /* device authentication */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_disconnect")]
            public static extern int inateck_scanner_ble_disconnect([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_get_battery")]
            public static extern string inateck_scanner_ble_get_battery([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_get_hardware_version")]
            public static extern string
                inateck_scanner_ble_get_hardware_version([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_get_software_version")]
            public static extern string
                inateck_scanner_ble_get_software_version([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_get_setting_info")]
            public static extern string inateck_scanner_ble_get_setting_info([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_set_setting_info")]
            public static extern string inateck_scanner_ble_set_setting_info([MarshalAs(UnmanagedType.LPStr)] string mac,
                [MarshalAs(UnmanagedType.LPStr)] string cmd); /* cmd is json string get from get_setting_info */


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_set_name")]
            public static extern int inateck_scanner_ble_set_name(
                [MarshalAs(UnmanagedType.LPStr)] string mac,
                [MarshalAs(UnmanagedType.LPStr)] string name);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_set_time")]
            public static extern int inateck_scanner_ble_set_time(
                [MarshalAs(UnmanagedType.LPStr)] string mac,
                [MarshalAs(UnmanagedType.I8)] long time);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_inventory_clear_cache")]
            public static extern int inateck_scanner_ble_inventory_clear_cache(
                [MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_inventory_upload_cache")]
            public static extern int inateck_scanner_ble_inventory_upload_cache(
                [MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_inventory_upload_cache_number")]
            public static extern int inateck_scanner_ble_inventory_upload_cache_number(
                [MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_reset")]
            public static extern int inateck_scanner_ble_reset([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_restart")]
            public static extern int inateck_scanner_ble_restart([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_close_all_code")]
            public static extern int inateck_scanner_ble_close_all_code([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_open_all_code")]
            public static extern int inateck_scanner_ble_open_all_code([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_reset_all_code")]
            public static extern int inateck_scanner_ble_reset_all_code([MarshalAs(UnmanagedType.LPStr)] string mac);


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_sdk_version")]
            public static extern string inateck_scanner_ble_sdk_version();


            [DllImport(ScannerBleC.LibPath, EntryPoint = "inateck_scanner_ble_debug")]
            public static extern string inateck_scanner_ble_debug(
                [MarshalAs(UnmanagedType.U1)] bool enable); /* Not recommended SDK test code. */


        } //ScannerBleC
        #endregion

        private readonly StringBuilder sb;

        public ScannerCommunicator()
        {
            this.sb = new StringBuilder();
            this.Log($"---------------------------------------------------------------\n" +
                     $"\t\t\t\t\t\tNew log beginning");
        }
        private string macAddress;
        public string MacAddress
        {
            get => this.macAddress;
            set
            {
                this.Log($"MacAddress changed to: {value}");
                this.macAddress = value;
            }
        }


        #region Public Methods

        /* Registration event used for scanning return data */
        public int RegisterEvent(Callback callback)
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var path = Path.GetFullPath(ScannerBleC.LibPath);

            if (!File.Exists(path))
                return -1;
            var result = ScannerBleC.inateck_scanner_ble_init(callback);
            return result;
        }

        /* used to uninstall the scanning result callback function */
        public int Destroy()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_destroy();
            return result;
        }

        /* start scanning */
        public int StartScan()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            return ScannerBleC.inateck_scanner_ble_start_scan();
        }

        /* stop scanning */
        public int StopScan()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_stop_scan();
            return result;
        }

        /* Get a list of all scanners found, returning json format data */
        public string GetDevices()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_get_devices();
            return result;
        }

        /*
		 * Connection scanner
		 * Parameters: mac string address
         * returning json string, {“mac”:”xx:xx:xx:xx:xx:xx”,“device_name”:”xxxxxx”,”product_name”:”xxxxxx”}
		 */
        public string Connect(Callback callback)
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            string result = ScannerBleC.inateck_scanner_ble_connect(this.MacAddress, callback);
            return result;
        }

        /*
		 * Back authorization interface, used for encrypted data communication
		 * Parameters: mac string address
		 */
        public int Auth()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            if (this.MacAddress == null)
            {
                return -1;
            }

            try
            {
                int result = ScannerBleC.inateck_scanner_ble_auth(this.MacAddress);
                return result;
            }
            catch (SEHException e)
            {
                throw;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /*
		 * Disconnect and scanning device, need to be called before application exit
		 * Parameters: mac string address
		 */
        public int Disconnect()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            if (this.MacAddress == null)
            {
                return -1;
            }
            
            var result = ScannerBleC.inateck_scanner_ble_disconnect(this.MacAddress);
            return result;
        }

        /*
		 * Obtaining Scanner Battery Level
		 * Parameters: mac string address
		 * returning Json string; {“level”:6}
		 */
        public string GetBattery()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_get_battery(this.MacAddress);
            return result;
        }

        /*
		 * To get the scanner hardware version number, you need to authenticate before you get it
		 * Parameters: mac string address
		 * returning Json string; {“verson”:”D180”}
		 */
        public string GetHardwareVersion()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            string result = ScannerBleC.inateck_scanner_ble_get_hardware_version(MacAddress);
            return result;
        }

        /*
		 * To get the scanner firmware version number, you need to authenticate before you get it
		 * Parameters: mac string address
		 * returning Json string; {“version”:”1.9”}
		 */
        public string GetSoftwareVersion()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            string result = ScannerBleC.inateck_scanner_ble_get_software_version(MacAddress);
            return result;
        }

        /*
		 * To obtain all the configuration information of the scanner, you need to authenticate firstly before obtaining it
		 * Parameters: mac string address
		 * returning all log of current settings, example code: 
         *  {"cmd":"GET_SETTINGS_INFO","args":{"is_success":0,"setting_list":[{"func_id":2,"data":1},
         *  {"func_id":16,"data":1},{"func_id":19,"data":1},{"func_id":26,"data":2},{"func_id":3,"data":0},
         *  {"func_id":25,"data":3},{"func_id":13,"data":0},{"func_id":18,"data":3},{"func_id":28,"data":3},
         *  {"func_id":8,"data":0},{"func_id":32,"data":0},{"func_id":36,"data":0},{"func_id":27,"data":2},{"func_id":30,"data":0}]}}
		 */
        public string GetSettingInfo()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_get_setting_info(this.MacAddress);
            return result;
        }

        /*
		 * Set the working mode of the scanner. Note that you need to authenticate before you can set it up
		 * Parameters: mac string address,cmd copies of all logs obtained by GetSettingInfo
		 * returning results in json format, {“code”:0}
		 */
        public string SetSettingInfo(string cmd)
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_set_setting_info(this.MacAddress, cmd);
            return result;
        }

        /*
		 * Settings Scanner Name Note: Authentication is required before setting
		 * Parameters: mac string address,name name
		 */
        public int SetName(string name)
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_set_name(this.MacAddress, name);
            return result;
        }

        /*
		 * Set up the scanner time, need to authenticate before setting
		 * Parameters: mac string address,time time
		 */
        public int SetTime(long time)
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_set_time(this.MacAddress, time);
            return result;
        }

        /* Scanner inventory mode: Clear cache */
        public int InventoryClearCache()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_inventory_clear_cache(this.MacAddress);
            return result;
        }

        /* Scanner inventory mode: transfer cached data */
        public int InventoryUploadCache()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_inventory_upload_cache(this.MacAddress);
            return result;
        }

        /*
		 * Scanner inventory mode: Get the amount of cached data (need to call)
		 * inateck_scanner_ble_inventory_upload_cache(std::string & mac) This interface returns The amount of cache data transmitted
		 * Parameters: mac string address
		 * returning amount of cached data
		 */
        public int InventoryUploadCacheNumber()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_inventory_upload_cache_number(this.MacAddress);
            return result;
        }

        /*
		 * Reset the scanner
		 * Parameters: mac string address
		 */
        public int Reset()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_reset(this.MacAddress);
            return result;
        }

        /*
		 * restart the scanner
		 * Parameters: mac string address
		 */
        public int Restart()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_restart(this.MacAddress);
            return result;
        }

        /*
		 * disable all code formats, including all one-dimensional, all two-dimensional, DDS, and Unclassified
		 * Parameters: mac string address
		 */
        public int CloseAllCode()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_close_all_code(this.MacAddress);
            return result;
        }

        /*
		 * turn on all one-dimensional, all two-dimensional, DDS, and any Unclassified code formats
		 * Parameters: mac string address
		 */
        public int OpenAllCode()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_open_all_code(this.MacAddress);
            return result;
        }

        /*
		 *restore factory settings
		 * Parameters: mac string address
		 */
        public int ResetAllCode()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_reset_all_code(this.MacAddress);
            return result;
        }

        /*
		 * get sdk version
		 */
        public string SdkVersion()
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_sdk_version();
            return result;
        }

        /*
		 * debug code
		 */
        public string Debug(bool enable) /* Chinese correction tool, do not need to test */
        {
            this.Log($"{MethodInfo.GetCurrentMethod()?.Name}: called");
            var result = ScannerBleC.inateck_scanner_ble_debug(enable);
            return result;
        }

        #endregion

        internal void Log(string logMessage)
        {
            if (this.LoggingEnabled)
            {
                int attempts = 0;
                bool wasSuccess = false;
                while (attempts <= 100)
                {
                    attempts++;
                    try
                    {
                        this.sb.Append(DateTime.Now + ":\t" + logMessage + "\n");
                        File.AppendAllText($@"C:\Test\CodeScannerControlLog\" + "log.txt", sb.ToString());
                        sb.Clear();
                        wasSuccess = true;
                    }
                    catch (Exception e)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
    }
}
