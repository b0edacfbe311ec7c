/*
 * Loads, validates, requests and saves the analyzer license, which is kept as JSON in the
 * machine-wide common application data folder. ValidateLicense() reads the primary file, tries a
 * second file when the primary is absent, and passes the stored base64 text to
 * ValidateLicense(string). That overload decodes the text, parses it with LicenseReader and checks
 * it against this machine and its expiry; on success it keeps the encoded text in storedLicense.
 * When StoreLicense is called it writes that field to the primary file, so a license found only in
 * the fallback file ends up saved to the primary one.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Multiwell.License;
using Newtonsoft.Json;
using System.Text;

namespace Branelor.MultiwellAnalyzer.Utilities
{
    public class LicenseHelper : ILicenseHelper
    {
        private readonly string ProductName;
     
        /// <summary>
        /// CommonApplicationData is shared by all users on the machine, so every account reads and
        /// writes the same license files.
        /// </summary>
        private static readonly string LocalLicensePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Instruments", "Multiwell");
        private static readonly string LocalLicenseFile = Path.Combine(LocalLicensePath, "analyzer.json");
        /// <summary>
        /// This file is consulted only when the primary file does not exist.
        /// </summary>
        private static readonly string LocalFBLicenseFile = Path.Combine(LocalLicensePath, "screen.json");

        /// <summary>
        /// Set by Load and LoadFallBack, which leave it null when the file is missing, and replaced
        /// after a successful string validation; StoreLicense serializes whatever it holds.
        /// </summary>
        private LicenseStorage storedLicense;
        /// <summary>
        /// One request object is reused: RequestLicense and GetRequestString each overwrite its
        /// LicenseKey before using it.
        /// </summary>
        private LicenseRequest licenseRequest;

        /// <summary>
        /// Within this class, only ValidateLicense() changes this, setting it to true when the
        /// fallback file supplied the license.
        /// </summary>
        public bool IsFallBackLicense { get; set; } = false;

        public LicenseHelper(string productName, string version)
        {
            ProductName = productName;
           licenseRequest = new LicenseRequest(productName, version);
        }

        /// <summary>
        /// If neither file exists, storedLicense stays null and the null-conditional passes null
        /// on. That produces the "Invalid license data" result instead of an exception.
        /// </summary>
        public LicenseResult ValidateLicense()
        {
            Load();
            if (storedLicense == null)
            {
                LoadFallBack();
                if (storedLicense != null)
                    IsFallBackLicense = true;
            }

            return ValidateLicense(storedLicense?.EncodedInfo);
        }

        public async Task<string> RequestLicense(string licenseKey)
        {
            licenseRequest.LicenseKey = licenseKey;

            var license = await licenseRequest.RegisterAsync();
           
            // The UTF-8 then base64 encoding mirrors Base64Decode, which ValidateLicense(string)
            // applies before parsing.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(license));
            return Convert.ToBase64String(bytes);
        }

        public string GetRequestString(string licenseKey)
        {
            licenseRequest.LicenseKey = licenseKey;
            return licenseRequest.ToRequestString();
        }

        private string Base64Decode(string base64)
        {
            // Convert.FromBase64String throws FormatException for text that is not valid base64.
            // ValidateLicense(string) does not catch it, so the exception reaches its caller.
            var bytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(bytes);
        }


        public LicenseResult ValidateLicense(string encryptedLicenseString)
        {
            if (encryptedLicenseString is null)
                return new LicenseResult() { HasValidLicense = false, ErrorMessage = "Invalid license data" };

            var license = LicenseReader.Read(Base64Decode(encryptedLicenseString));

            if (license != null)
            {
                // A license with no registration date is stamped with the current local time
                // before validation, so the result carries a date.
                if (!license.RegistrationDate.HasValue)
                {
                    license.RegistrationDate = DateTime.Now;
                }

                var validationResult = ValidateLicense(license);

                if (validationResult.HasValidLicense)
                {
                    // Only a license that passes validation replaces storedLicense; a failed one
                    // leaves the earlier value in place for StoreLicense.
                    storedLicense = new LicenseStorage() { EncodedInfo = encryptedLicenseString };
                    
                }
                return validationResult;

            }
            else
                return new LicenseResult() { HasValidLicense = false, ErrorMessage = "Invalid license data" };
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: machine binding first, then expiry.
        /// For example, a license with Analyzer true whose Expiration was yesterday returns
        /// HasValidLicense false with "License has expired", plus its key and expiry date.
        /// </summary>
        private LicenseResult ValidateLicense(BasicLicense license)
        {
            LicenseResult result = new LicenseResult()
            {
                HasValidLicense = false
            };

            if (license != null)
            {
                if (!ThisPc.IsLicensed(license))
                {
                    result.ErrorMessage = "License is not valid for this machine";
                    return result;
                }

                // Expiry is checked only for analyzer licenses that have a date, so a missing
                // Expiration never expires. A license with Analyzer false or null skips this check
                // and ends up invalid at the next step, with no error message.
                if (license.Analyzer == true && license.Expiration != null && license.Expiration < DateTime.Now)
                {
                    result.ErrorMessage = "License has expired";
                    result.Expiration = license.Expiration;
                    result.Key = license.LicenseKey;
                    return result;
                }

                result.HasValidLicense = license.Analyzer == true;
                result.Key = license.LicenseKey;
                result.Expiration = license.Expiration;
                if (license.RegistrationDate == null)
                {
                    result.RegistrationDate = DateTime.Now;
                }
                else
                {
                    result.RegistrationDate = license.RegistrationDate.Value;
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

        /// <summary>
        /// Creates the folder on first use and overwrites analyzer.json with the compact JSON of
        /// storedLicense. It writes only the primary file, never the fallback.
        /// </summary>
        public void StoreLicense()
        {
            if (!Directory.Exists(LocalLicensePath))
            {
                Directory.CreateDirectory(LocalLicensePath);
            }

            var json = JsonConvert.SerializeObject(storedLicense, Formatting.None);

            using (StreamWriter sw = new StreamWriter(LocalLicenseFile, false))
            {
                sw.Write(json);
            }
        }

        /// <summary>
        /// Shape of the JSON on disk: a single EncodedInfo field holding the base64 license text.
        /// </summary>
        private class LicenseStorage
        {
            public string EncodedInfo = string.Empty;
        }
    }
}
