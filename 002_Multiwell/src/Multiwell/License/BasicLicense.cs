/*
 * Holds the license fields that LicenseReader deserializes from a verified license and that
 * ThisPc.IsLicensed compares with this machine's hardware values. The data annotations mark which
 * fields are required and cap string lengths for any validator that reads them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Multiwell.License
{
  public class BasicLicense
  {
    [Required]
    public string LicenseKey { get; set; }

    [Required]
    [MaxLength(256)]
    public string MachineName { get; set; }

    [Required]
    [MaxLength(256)]
    public string BiosManufacturer { get; set; }

    [Required]
    [MaxLength(256)]
    public string BiosModel { get; set; }

    /// <summary>
    /// Setting AllowEmptyStrings lets an empty SKU pass validation, which matches LocalPC returning
    /// an empty string when its WMI query fails.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [MaxLength(256)]
    public string SystemSKU { get; set; }

    [Required]
    [MaxLength(256)]
    public string HardDriveSerialNumber { get; set; }

    [MaxLength(256)]
    public string CpuId { get; set; }

    /// <summary>
    /// This field may hold several addresses joined by ';', and IsLicensed compares only the first
    /// one.
    /// </summary>
    [MaxLength(450)]
    public string MacAddress { get; set; }

    public DateTime? RegistrationDate { get; set; }

    public DateTime? Expiration { get; set; }

    public bool? Screen { get; set; }
    public bool? Analyzer { get; set; }

    [MaxLength(256)]
    public string SerialNumber { get; set; }

    public string Version { get; set; }
  }
}
