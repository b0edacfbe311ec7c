/*
 * Wraps a LicenseResult in an exception, using the result's error text as its message, and records
 * whether the user aborted.
 */
using System;

namespace Multiwell.License
{
  public class LicenseException : Exception
  {
    public LicenseResult LicenseResult { get; private set; }
    public bool IsUserAbort { get; private set; }

    /// <summary>
    /// The result must not be null, because its ErrorMessage is read in the base constructor call.
    /// </summary>
    public LicenseException(LicenseResult result, bool isUserAbort) : base(result.ErrorMessage)
    {
      LicenseResult = result;
      IsUserAbort = isUserAbort;
    }
  }
}
