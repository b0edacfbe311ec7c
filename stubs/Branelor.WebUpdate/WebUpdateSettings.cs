// Stand-in for Branelor.WebUpdate (the maker's update service, not served): WebUpdateSettings, which product to look for.
namespace Branelor.WebUpdate
{
    public class WebUpdateSettings
    {
        public WebUpdateSettings(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }
}
