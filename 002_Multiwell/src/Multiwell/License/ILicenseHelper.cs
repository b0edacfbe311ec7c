/*
 * Declares how to validate and store a license and mark fallback use.
 */
namespace Multiwell.License
{
  public interface ILicenseHelper
  {
    bool IsFallBackLicense { get; set; }
    LicenseResult ValidateLicense();
    void StoreLicense();
  }
}
