/*
 * Reads this machine's identity once per process through a lazily created singleton. The values
 * are the machine name, the MAC addresses of physical adapters in preference order, the system
 * drive's serial, the CPU ID, and the manufacturer, model and SKU from WMI. All values are
 * gathered in the private constructor and then exposed read-only; ThisPc forwards them. The WMI
 * helpers swallow exceptions and fall back to an empty string or false, but the drive-serial
 * lookup lets exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;

namespace Multiwell.License
{
  public class LocalPC
  {
    /// <summary>
    /// The Lazy default thread-safe mode runs the constructor once even under concurrent access. If
    /// the constructor throws, the exception is cached and rethrown on every later access to
    /// Instance.
    /// </summary>
    private static readonly Lazy<LocalPC> _instance = new Lazy<LocalPC>(() => new LocalPC());

    public static LocalPC Instance => _instance.Value;

    private LocalPC()
    {
      this.MachineName = Environment.MachineName;
      this.MacAddresses = GetMacAddresses();
      // The directory root is the system drive's root, for example "C:\", which
      // GetPhysicalDriveSerialNumber trims to "C:".
      this.HardDriveSerialNumber = GetPhysicalDriveSerialNumber(System.IO.Directory.GetDirectoryRoot(Environment.SystemDirectory));
      // Only the first WMI instance is read, so on a machine with several processors the first
      // processor's ID is used.
      this.CpuId = GetWmiPropertyValue("SELECT * FROM Win32_Processor", "ProcessorId");
      this.BiosManufacturerName = GetWmiPropertyValue("SELECT * FROM Win32_ComputerSystem", "Manufacturer");
      this.BiosModel = GetWmiPropertyValue("SELECT * FROM Win32_ComputerSystem", "Model");
      this.SystemSku = GetWmiPropertyValue("SELECT * FROM Win32_ComputerSystem", "SystemSKUNumber");
    }

    public string MachineName { get; }

    public IEnumerable<string> MacAddresses { get; }

    public string HardDriveSerialNumber { get; }

    public string CpuId { get; }

    public string BiosManufacturerName { get; }

    public string BiosModel { get; }

    public string SystemSku { get; }

    /// <summary>
    /// Looks up the WMI adapter that has the same IPv4 interface index and reports USB when its
    /// PNPDeviceID starts with "USB\". Any failure, such as an adapter whose IPv4 properties cannot
    /// be read, counts as not USB.
    /// </summary>
    private static bool IsUsbNetworkInterface(NetworkInterface nic)
    {
      try
      {
        var selectQuery = string.Format(
            "SELECT * FROM Win32_NetworkAdapter WHERE InterfaceIndex = {0}"
          , nic.GetIPProperties().GetIPv4Properties().Index);

        using (var results = new ManagementObjectSearcher(selectQuery))
        {
          foreach (var result in results.Get())
          {
            var pnpDeviceId = (((ManagementObject)result)["PNPDeviceID"] as string) ?? string.Empty;
            if (pnpDeviceId.StartsWith(@"USB\", StringComparison.OrdinalIgnoreCase))
              return true;
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// Treats loopback, tunnel and PPP interfaces, descriptions containing "virtual", and adapters
    /// whose WMI PhysicalAdapter is false as virtual. A null PhysicalAdapter or any exception
    /// leaves the adapter counted as physical.
    /// </summary>
    public static bool IsVirtualNetworkInterface(NetworkInterface nic)
    {
      try
      {
        // filter out non-physical network adapters
        if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback
          || nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel
          || nic.NetworkInterfaceType == NetworkInterfaceType.Ppp)
          return true;
        if (nic.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0)
          return true;

        // filter out virtual network adapters
        var selectQuery = string.Format(
          "SELECT * FROM Win32_NetworkAdapter WHERE InterfaceIndex = {0}"
        , nic.GetIPProperties().GetIPv4Properties().Index);

        using (var results = new ManagementObjectSearcher(selectQuery))
        {
          foreach (var result in results.Get())
          {
            // The property comes back boxed, so "as bool?" yields null when it is missing or not a
            // bool.
            bool? isPhysical = result["PhysicalAdapter"] as bool?;
            if (isPhysical == false)
              return true;
          }
        }
      }
      catch { }
      return false;
    }

    /// <summary>
    /// The sort key puts active non-USB adapters at 0, inactive non-USB adapters at 1 and USB
    /// adapters at 2, then orders by name. For example, a down "Wi-Fi", an up "Ethernet" and an up
    /// USB dongle come out as Ethernet, Wi-Fi, dongle. ThisPc.MacAddress takes the first entry, so
    /// this order decides which MAC a request sends.
    /// </summary>
    internal static IEnumerable<string> GetMacAddresses()
    {
      var nics = NetworkInterface
        .GetAllNetworkInterfaces()
        .Where(nic => !IsVirtualNetworkInterface(nic))
        .Where(nic => nic.Description.IndexOf("bluetooth", StringComparison.OrdinalIgnoreCase) < 0)
        .ToList();

      var sortedNics = nics
        .Select(nic => new { Interface = nic, IsUsb = IsUsbNetworkInterface(nic), IsActive = nic.OperationalStatus == OperationalStatus.Up })
        .OrderBy(nic => nic.IsUsb ? 2 : nic.IsActive ? 0 : 1) // Prefer active adapters, then inactive, then USB adapters
        .ThenBy(nic => nic.Interface.Name)
        .ToList();

      var macs = new List<string>();

      foreach (var nic in sortedNics)
      {
        // An adapter with no hardware address still adds an entry: PhysicalAddress.ToString gives
        // upper-case hex with no separators, or an empty string.
        if (nic.Interface.GetPhysicalAddress() != null)
          macs.Add(nic.Interface.GetPhysicalAddress().ToString());
      }

      return macs;
    }


    /// <summary>
    /// Returns the named property of the first matching instance, or null if that property is null.
    /// It returns an empty string when nothing matches or any exception occurs. item.Get()
    /// refreshes the object's properties before the read.
    /// </summary>
    internal static string GetWmiPropertyValue(string query, string property)
    {
      try
      {
        using (var searcher = new ManagementObjectSearcher(query))
        {
          foreach (var item in searcher.Get().OfType<ManagementObject>())
          {
            item.Get();
            return item[property]?.ToString();
          }
        }
      }
      catch { }
      return string.Empty;
    }

    /// <summary>
    /// Follows the logical disk to its first partition and then to that partition's first physical
    /// drive, and reads the drive's SerialNumber.
    /// </summary>
    internal static string GetPhysicalDriveSerialNumber(string driveLetter)
    {
      // A root such as "C:\" is cut to "C:" because the WMI DeviceID of a logical disk has no
      // trailing backslash. Input of two characters or fewer is used unchanged.
      if (driveLetter?.Length > 2 && driveLetter[1] == ':')
        driveLetter = driveLetter.Substring(0, 2);
      string physicalDriveId = string.Empty;
      string deviceId = string.Empty;
      string serialNumber = string.Empty;

      using (var diskPartitionQuery = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID=\"" + driveLetter + "\"} WHERE ResultClass=Win32_DiskPartition"))
      {
        // Nothing here catches exceptions: when a query finds no instance, obj is null and the
        // indexer throws. When this runs from the constructor, that exception propagates out of
        // Instance.
        var obj = diskPartitionQuery.Get().OfType<ManagementObject>().FirstOrDefault();
        deviceId = obj["DeviceID"]?.ToString();
      }

      using (var diskDriveQuery = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID=\"" + deviceId + "\"} WHERE ResultClass=Win32_DiskDrive"))
      {
        var obj = diskDriveQuery.Get().OfType<ManagementObject>().FirstOrDefault();
        physicalDriveId = obj["DeviceID"]?.ToString();
        serialNumber = obj["SerialNumber"]?.ToString();
      }

      // When the physical drive reports no serial, the logical disk's VolumeSerialNumber is used
      // instead.
      if (string.IsNullOrEmpty(serialNumber))
      {
        using (var diskDriveQuery = new ManagementObjectSearcher($"SELECT * FROM Win32_LogicalDisk WHERE DeviceID = '{driveLetter}'"))
        {
          var obj = diskDriveQuery.Get().OfType<ManagementObject>().FirstOrDefault();
          serialNumber = obj["VolumeSerialNumber"]?.ToString();
        }
      }

      return serialNumber;
    }
  }
}
