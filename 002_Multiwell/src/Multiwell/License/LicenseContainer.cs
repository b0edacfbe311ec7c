/*
 * Carries a signed license. It holds the license JSON and its signature, both as Base64, and the
 * signer's RSA public key as XML.
 */
using Newtonsoft.Json;

namespace Multiwell.License
{
  /// <remarks>
  /// LicenseContainer.License and LicenseContainer.Signature are Base64 encoded
  /// </remarks>
  public class LicenseContainer
  {
    public string License { get; set; }
    public string Signature { get; set; }
    public string PublicKey { get; set; }

    /// <summary>
    /// If the text is the JSON literal null, this returns null, and LicenseReader.Read then returns
    /// null as well.
    /// </summary>
    internal static LicenseContainer FromJson(string licenseContainerJson)
    {
      return JsonConvert.DeserializeObject<LicenseContainer>(licenseContainerJson);
    }

    public string ToJson()
    {
      return JsonConvert.SerializeObject(this);
    }
  }
}
