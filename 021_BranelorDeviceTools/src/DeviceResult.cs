namespace Branelor.DeviceTools
{
    /// <summary>
    /// Outcome of a device call: success, or failure with a message.
    /// </summary>
    public class DeviceResult
    {
        private readonly bool ok;
        private readonly string message;

        private DeviceResult(bool ok, string message)
        {
            this.ok = ok;
            this.message = message;
        }

        public static DeviceResult CreateOkResult() => new DeviceResult(true, string.Empty);

        public static DeviceResult CreateFailResult(string message) => new DeviceResult(false, message);
    }
}
