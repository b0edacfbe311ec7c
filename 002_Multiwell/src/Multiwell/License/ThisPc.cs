/*
 * Exposes LocalPC's cached hardware values as instance properties, which LicenseRequest inherits
 * and serializes. It also decides whether a license belongs to this machine.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Multiwell.License
{
  public class ThisPc
  {

    public static bool IsLicensed(BasicLicense license)
    {
      var localPC = new ThisPc();

      // Only the first of several ';'-separated addresses is checked; for example, "AA11;BB22"
      // checks "AA11". A null MacAddress throws here.
      var licensedMacAddress = license.MacAddress.Contains(";")
        ? license.MacAddress.Split(';')[0]
        : license.MacAddress;

      // The licensed address passes if it equals any local adapter's address, ignoring case, not
      // only the preferred one.
      bool macAddressMismatch = !LocalPC.Instance.MacAddresses.Contains(licensedMacAddress, StringComparer.OrdinalIgnoreCase);

      // All other fields need exact, case-sensitive equality, so a null CpuId in the license does
      // not match an empty local value.
      return license.MachineName == localPC.MachineName
        && license.BiosManufacturer == localPC.BiosManufacturerName
        && license.BiosModel == localPC.BiosModel
        && license.CpuId == localPC.CpuId
        && license.HardDriveSerialNumber == localPC.HardDriveSerialNumber
        && !macAddressMismatch
        && license.SystemSKU == localPC.SystemSku;
    }

    public string MachineName => LocalPC.Instance.MachineName;

    /// <summary>
    /// This is null when no adapter passed LocalPC's filters.
    /// </summary>
    public string MacAddress => LocalPC.Instance.MacAddresses.FirstOrDefault();

    public string HardDriveSerialNumber => LocalPC.Instance.HardDriveSerialNumber;

    public string CpuId => LocalPC.Instance.CpuId;

    public string BiosManufacturerName => LocalPC.Instance.BiosManufacturerName;

    public string BiosModel => LocalPC.Instance.BiosModel;

    public string SystemSku => LocalPC.Instance.SystemSku;
  }
}
