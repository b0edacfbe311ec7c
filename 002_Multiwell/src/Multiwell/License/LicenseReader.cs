/*
 * Returns a BasicLicense only when the container's public key equals the RSA key embedded as a
 * manifest resource and the signature over the decoded license bytes verifies with SHA-512 and
 * PKCS#1 padding. Any other mismatch returns null. The string overload first parses the container
 * JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Multiwell.License
{
  public static class LicenseReader
  {
    public static BasicLicense Read(string licenseContainerJson)
    {
      // A null input short-circuits to null, before any parsing happens.
      if (licenseContainerJson == null) return null;
      return Read(LicenseContainer.FromJson(licenseContainerJson));
    }

    public static BasicLicense Read(LicenseContainer container)
    {
      if (container == null) return null;

      // Malformed Base64 throws a FormatException here rather than returning null.
      var license = Convert.FromBase64String(container.License);
      var signature = Convert.FromBase64String(container.Signature);

      // The key sent in the container is only compared, never used to verify. Verification always
      // runs with the embedded key.
      var rsaContainer = RSA.Create();
      rsaContainer.FromXmlString(container.PublicKey);
      var containerKey = rsaContainer.ExportParameters(false);

      var rsaClient = RSA.Create();
      using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Multiwell_License.License-PublicKey.xml"))
      using (var reader = new StreamReader(stream))
      {
        rsaClient.FromXmlString(reader.ReadToEnd());
      }
      var clientKey = rsaClient.ExportParameters(false);

      // Matching both modulus and exponent rejects a container signed under any other key pair,
      // even if the signature would verify against the key it carries.
      if (!clientKey.Modulus.SequenceEqual(containerKey.Modulus)) return null;
      if (!clientKey.Exponent.SequenceEqual(containerKey.Exponent)) return null;

      if (!rsaClient.VerifyData(
            license,
            signature,
            HashAlgorithmName.SHA512,
            RSASignaturePadding.Pkcs1)) return null;

      // The signed bytes are UTF-8 JSON, so the license is parsed only after the signature check
      // passes.
      return JsonConvert.DeserializeObject<BasicLicense>(Encoding.UTF8.GetString(license));
    }
  }
}
