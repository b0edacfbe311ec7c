/*
 * Registers this machine with the license service. The request is the JSON of the inherited ThisPc
 * hardware values plus the key and version, Base64-encoded between BEGIN and END banner lines that
 * name the product, and posted as plain text. On success the banner is trimmed from the reply and
 * the Base64 inside is decoded into a LicenseContainer. On a failure status an ErrorResponse built
 * from the body is thrown.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Multiwell.License
{
  public class LicenseRequest : ThisPc
  {
    private const string REGISTER_URI = "https://license.example/api/License";
    /// <summary>
    /// These are fragments of the reply's banner lines: Header ends the BEGIN line and Footer
    /// starts the END line.
    /// </summary>
    private const string Header = " LICENSE ----------";
    private const string Footer = "---------- END ";
    /// <summary>
    /// The constructor always overwrites this initial value.
    /// </summary>
    private readonly string ProductName = "Incub8-Screen";

    public LicenseRequest(string productName, string productVersion)
    {
      LicenseKey = string.Empty;
      // Upper-casing makes the banner read, for example, "BEGIN ABC LICENSE REQUEST".
      ProductName = productName.ToUpper();
      ProductVersion = productVersion;
    }

    public string LicenseKey { get; set; }
    public string ProductVersion { get; set; }

    public async Task<LicenseContainer> RegisterAsync()
    {
      var content = new StringContent(this.ToRequestString(), Encoding.UTF8, "text/plain");
      var response = await Http.PostAsync(REGISTER_URI, content).ConfigureAwait(false);
      var response_text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
      if (response.IsSuccessStatusCode)
      {
        // The reply text after the first Header match is kept. For example, "...BEGIN ABC LICENSE
        // ----------\r\nQUJD..." becomes "\r\nQUJD...".
        if (response_text.IndexOf(Header) > 0)
          response_text = response_text.Substring(response_text.IndexOf(Header) + Header.Length);
        if (response_text.IndexOf(Footer) > 0)
          response_text = response_text.Substring(0, response_text.IndexOf(Footer));
        // Leading newlines left after the header is stripped are removed before the Base64 is
        // decoded.
        while (response_text.StartsWith(Environment.NewLine))
          response_text = response_text.Substring(Environment.NewLine.Length);
        return LicenseContainer.FromJson(Encoding.UTF8.GetString(Convert.FromBase64String(response_text)));
      }
      // A failure body is expected to be a JSON string array of the error text and ID.
      throw ErrorResponse.FromJson(response.ReasonPhrase, response_text);
    }

    public string ToRequestString()
    {
      // Json.NET writes the public properties, including the inherited hardware ones, but not the
      // private ProductName field.
      string jsonText = JsonConvert.SerializeObject(this);
      // InsertLineBreaks wraps the Base64 every 76 characters.
      string base64Text = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonText), Base64FormattingOptions.InsertLineBreaks);
      var sb = new StringBuilder();
      sb.AppendLine("---------- BEGIN " + ProductName + " LICENSE REQUEST ----------");
      sb.AppendLine(base64Text);
      sb.AppendLine(Footer + ProductName + " LICENSE REQUEST ----------");
      return sb.ToString();
    }

    private bool ConvertErrors(string text, out string[] errors)
    {
      bool success = true;

      JsonSerializerSettings settings = new JsonSerializerSettings();
      settings.Error += (s, e) =>
      {
        success = false;
        e.ErrorContext.Handled = true;
      };
      errors = JsonConvert.DeserializeObject<string[]>(text);

      return success;
    }

    /// <summary>
    /// A single static client is shared by every request.
    /// </summary>
    private static HttpClient Http = new HttpClient();
  }
}
