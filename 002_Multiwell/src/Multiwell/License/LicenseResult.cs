/*
 * Reports a license check's validity, key, dates and error text. RegistrationDate defaults to the
 * time the object is created.
 */
using System;

namespace Multiwell.License
{
  public class LicenseResult
  {
    public bool HasValidLicense { get; set; }

    public string Key { get; set; }

    public DateTime RegistrationDate { get; set; } = DateTime.Now;

    public DateTime? Expiration { get; set; }

    public string ErrorMessage { get; set; }
  }
}
