/*
 * Finds, checks and saves a product license that is kept as a base64 string of license data.
 * ValidateLicense() reads a small JSON record from the primary file and tries the second file only
 * when the first gives no record. It then passes the encoded text to the string overload, which
 * decodes it, reads it with LicenseReader and checks the machine binding, the expiry and the
 * Screen flag. A passing string is kept in storedLicense, and StoreLicense writes that to the
 * primary file, so a fallback license that validates is saved under the primary name.
 */
using System;
using Multiwell.License;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Branelor.MultiwellScreen.Utilities
{
    public class LicenseHelper : ILicenseHelper
    {
        /// <summary>
        /// Both license files sit in this folder under the common application data directory, and
        /// StoreLicense creates the folder on demand.
        /// </summary>
        private static readonly string LocalLicensePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Instruments", "Multiwell");
        private static readonly string LocalLicenseFile = Path.Combine(LocalLicensePath, "screen.json");
        private static readonly string LocalFBLicenseFile = Path.Combine(LocalLicensePath, "analyzer.json");

        private readonly string ProductName;
        /// <summary>
        /// Built once in the constructor. RequestLicense and GetRequestString overwrite its
        /// LicenseKey on each call, so the request keeps the last key passed.
        /// </summary>
        private LicenseRequest licenseRequest;

        /// <summary>
        /// ValidateLicense() sets this to true when the record came from the fallback file, and
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool IsFallBackLicense { get; set; } = false;

        /// <summary>
        /// JSON shape of both license files: one field holding the base64 license text.
        /// </summary>
        private class LicenseStorage
        {
            public string EncodedInfo = string.Empty;
        }

        /// <summary>
        /// Null until a file is loaded or a string validates; StoreLicense serializes whatever this
        /// holds at that moment.
        /// </summary>
        private LicenseStorage storedLicense;

        public LicenseHelper(string productName, string version)
        {
            ProductName = productName;
            licenseRequest = new LicenseRequest(productName, version);
        }

        #region Load / Save
        public LicenseResult ValidateLicense()
        {
            Load();

            if (storedLicense == null)
            {
                LoadFallBack();

                if (storedLicense != null)
                {
                    IsFallBackLicense = true;
                }
            }

            // A missing record passes null on, and the overload turns that into an "Invalid
            // license data" result instead of an exception.
            return ValidateLicense(storedLicense?.EncodedInfo);
        }
        public async Task<string> RequestLicense(string licenseKey)
        {
            licenseRequest.LicenseKey = licenseKey;

            var c = await licenseRequest.RegisterAsync();
            // The registration result is serialized to JSON, UTF-8 encoded and then base64
            // wrapped; these two outer layers are the ones Base64Decode removes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(c)));
        }
        public string GetRequestString(string licenseKey)
        {
            licenseRequest.LicenseKey = licenseKey;
            return licenseRequest.ToRequestString();
        }

        private string Base64Decode(string base64)
        {
            // Convert.FromBase64String throws FormatException on malformed input, and
            // ValidateLicense(string) does not catch it.
            var b64Bytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(b64Bytes);
        }

        public LicenseResult ValidateLicense(string encryptedLicenseString)
        {
            if (encryptedLicenseString == null)
            {
                return new LicenseResult() { HasValidLicense = false, ErrorMessage = "Invalid license data" };
            }

            BasicLicense license = LicenseReader.Read(Base64Decode(encryptedLicenseString));

            if (license != null)
            {
                // A missing registration date is set to the current time before validation, so
                // results for licenses read here always carry a date.
                if (!license.RegistrationDate.HasValue)
                {
                    license.RegistrationDate = DateTime.Now;
                }

                var result = ValidateLicense(license);
                if (result.HasValidLicense)
                {
                    // Only a passing string replaces storedLicense; a failing one leaves the
                    // previous record in place.
                    storedLicense = new LicenseStorage
                    {
                        EncodedInfo = encryptedLicenseString,
                    };
                }

                return result;
            }
            else
            {
                return new LicenseResult() { HasValidLicense = false, ErrorMessage = "Invalid license data" };
            }
        }

        private LicenseResult ValidateLicense(BasicLicense license)
        {
            LicenseResult result = new LicenseResult() { HasValidLicense = false };

            if (license != null)
            {
                // The machine binding is checked first, so a license issued for another PC reports
                // that error even when it has also expired.
                if (!ThisPc.IsLicensed(license))
                {
                    result.ErrorMessage = "License is not valid for this machine";
                }
                else if (license.Screen == true && license.Expiration != null && license.Expiration < DateTime.Now)
                {
                    result.ErrorMessage = "License has expired";
                    result.Expiration = license.Expiration;
                    result.Key = license.LicenseKey;
                }
                else
                {
                    // Valid only when Screen is true. A license with Screen false or null ends
                    // here with HasValidLicense false and no ErrorMessage, even if it has expired,
                    // because the expiry branch requires Screen.
                    result.HasValidLicense = license.Screen ?? false;
                    result.Key = license.LicenseKey;
                    result.Expiration = license.Expiration;

                    if (license.RegistrationDate == null)
                    {
                        result.RegistrationDate = DateTime.Now;
                    }
                    else
                    {
                        result.RegistrationDate = (DateTime)license.RegistrationDate;
                    }
                }

            }
            else
            {
                result.ErrorMessage = "License object is null";
            }

            return result;
        }

        private void Load()
        {
            storedLicense = Load(LocalLicenseFile);
        }
        private void LoadFallBack()
        {
            storedLicense = Load(LocalFBLicenseFile);
        }

        private LicenseStorage Load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<LicenseStorage>(File.ReadAllText(path));
        }

        public void StoreLicense()
        {
            if (!Directory.Exists(LocalLicensePath))
            {
                Directory.CreateDirectory(LocalLicensePath);
            }

            string json = JsonConvert.SerializeObject(storedLicense, Formatting.None);
            // The false argument overwrites any existing file; the fallback file is never written.
            using (var w = new StreamWriter(LocalLicenseFile, false))
            {
                w.Write(json);
            }
        }
        #endregion

    }
}
