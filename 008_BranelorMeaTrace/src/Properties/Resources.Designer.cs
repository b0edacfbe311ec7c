namespace Branelor.MeaTrace.Properties {
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class for the tool strip images of the trace display.
    /// </summary>
    internal class Resources {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (ReferenceEquals(resourceMan, null)) {
                    resourceMan = new ResourceManager("Branelor.MeaTrace.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap AdjustSignal => (Bitmap)ResourceManager.GetObject("AdjustSignal", resourceCulture);

        internal static Bitmap Exclude => (Bitmap)ResourceManager.GetObject("Exclude", resourceCulture);

        internal static Bitmap ZoomIn => (Bitmap)ResourceManager.GetObject("ZoomIn", resourceCulture);

        internal static Bitmap ZoomOut => (Bitmap)ResourceManager.GetObject("ZoomOut", resourceCulture);
    }
}
