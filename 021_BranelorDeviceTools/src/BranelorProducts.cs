/*
 * Holds the numeric identifiers that tell Branelor instruments apart by vendor and product id, an
 * enum of the stimulation kinds a W2100 headstage can report, and a plain property bag with one
 * W2100 test stimulator's serial number, slot position and electrical ranges. No methods are
 * shown, so nothing here enforces a call order or shares state. Callers compare a device's
 * reported ids against the constants and fill the info object themselves.
 */
namespace Branelor.DeviceTools
{
  //
  // possible stimulus types of StimulusCommand
  // BRANELOR Card e.g. is neither Optical, nor neuro, but can be opened with stimulus generator.
  //
  public enum EnW2100StimulationType
  {
    /// <summary>
    /// Being zero, Unknown is what a fresh W2100StgInfo reports until StimulationType is set. The
    /// later members count up implicitly, so Opto is 1, Neuro is 2 and None is 3, and inserting a
    /// member before None shifts its value.
    /// </summary>
    Unknown = 0,
    Opto,
    Neuro,
    /// <summary>
    /// None is a separate value from Unknown, so code that branches on the type has to handle the
    /// two cases apart.
    /// </summary>
    None
  }

  //
  // W2100 test stimulus info
  //
  public class W2100StgInfo
  {
    /// <summary>
    /// No constructor is declared, so SerialNumber stays null until assigned. Every int property
    /// starts at 0, so a zero range or resolution may only mean the value was never filled.
    /// </summary>
    public string SerialNumber { get; set; }
    public EnW2100StimulationType StimulationType { get; set; }

    /// <summary>
    /// The slot number and the consecutive headstage index are kept as two separate values, so code
    /// must not treat one as the other.
    /// </summary>
    public int TimeslotNumber { get; set; }
    public int ConsecutiveHeadstageIndex { get; set; }

    /// <summary>
    /// The name of each property carries its unit, nanoamperes, microvolts or nanoseconds, so a
    /// caller must convert to that unit before storing a value.
    /// </summary>
    public int CurrentRangeInNanoAmp { get; set; }
    public int CurrentResolutionInNanoAmp { get; set; }

    public int VoltageRangeInMicroVolt { get; set; }
    public int VoltageResolutionInMicroVolt { get; set; }

    public int TimeResolutionInNanoSeconds { get; set; }

    /// <summary>
    /// Unlike the properties above, the DAC properties name no unit, and nothing here links them to
    /// the nanoamp and microvolt values.
    /// </summary>
    public int DacVoltageRange { get; set; }
    public int DacVoltageResolution { get; set; }
    public int DacCurrentRange { get; set; }
    public int DacCurrentResolution { get; set; }
    public int DacBits { get; set; }
  }



  /// <summary>
  /// All members are const, so C# copies their values into each assembly that uses them. A changed
  /// value only takes effect there after that assembly is rebuilt.
  /// </summary>
  public static class BranelorProducts
  {
    /// <summary>
    /// A USB device is identified by its vendor id together with its product id, and the same
    /// product id may appear under either vendor id.
    /// </summary>
    public const ushort Branelor_Old_Vendor_Id = 0xABCD;                                              // old BRANELOR vendor id (hex, see Windows Device Manager UsbDevice Description)
    public const ushort Branelor_New_Vendor_Id = 0x1E26;                                              // new BRANELOR vendor id
    /// <summary>
    /// This vendor id is for PCI devices. The USB product ids below are listed under the USB vendor
    /// ids.
    /// </summary>
    public const ushort Branelor_PCI_Vendor_Id = 0x10E8;                                              // BRANELOR PCI vendor id
    public const ushort Branelor_Product_Id_MC_Card = 0x80E8;                                         // MC_Card (BRANELOR Development Instrument)
    public const ushort Branelor_Product_Id_MEA2100 = 0xC541;                                         // MEA2100 (BRANELOR Data Acquisition Instrument)
    public const ushort Branelor_Product_Id_MEA2100_256 = 0xC545;                                     // MEA2100 256
    public const ushort Branelor_Product_Id_MEA2100_Beta_Screen = 0xC547;                             // MEA2100 Beta Screen
    public const ushort Branelor_Product_Id_ME2100 = 0xC546;                                          // ME2100
    /// <summary>
    /// MEA2100-LP and MEA2100-Mini share 0xC548, so a lookup by product id alone returns the same
    /// instrument for both.
    /// </summary>
    public const ushort Branelor_Product_Id_MEA2100_LP = 0xC548;                                      // MEA2100-LP
    public const ushort Branelor_Product_Id_MEA2100_Mini = 0xC548;                                    // MEA2100-Mini
    public const ushort Branelor_Product_Id_GE2100 = 0xC54E;                                          // MEA2100 256 (GE)
    public const ushort Branelor_Product_Id_MEA2100_Lite = 0xC543;                                    // MEA2100-Lite
    public const ushort Branelor_Product_Id_WPA8 = 0xC580;                                            // WPA-8
    public const ushort Branelor_Product_Id_WPA4 = 0xC581;                                            // WPA-4
    public const ushort Branelor_Product_Id_WPA16 = 0xC582;                                           // WPA-16
    public const ushort Branelor_Product_Id_WPA32 = 0xC583;                                           // WPA-32
    public const ushort Branelor_Product_Id_MEA1060 = 0xC501;                                         // MEA1060
    public const ushort Branelor_Product_Id_MEA256 = 0xC540;                                          // MEA256
    public const ushort Branelor_Product_Id_USBME256 = 0xC504;                                        // USB-ME256
    public const ushort Branelor_Product_Id_USBME128 = 0xC505;                                        // USB-ME128
    public const ushort Branelor_Product_Id_USBME64 = 0xC506;                                         // USB-ME64
    public const ushort Branelor_Product_Id_USBME32 = 0xC507;                                         // USB-ME32
    public const ushort Branelor_Product_Id_USBME16 = 0xC508;                                         // USB-ME16
    /// <summary>
    /// This id falls outside the 0xC5xx range used by the MEA, WPA and USB-ME products above, so a
    /// range test on the high byte would miss it.
    /// </summary>
    public const ushort Branelor_Product_Id_Ci4600VDI = 0xA100;                                       // Ci 4600 VDI
    //
    // W2100 Products
    // 
    public const ushort Branelor_Product_Id_W2100 = 0xC588;                                           // W2100
    // 
    // MEAPARK
    // 
    public const ushort Branelor_Product_Id_MEAPark = 0xC551;                                         // MEAPark
    //
    // Stimulus generator products
    //
    public const ushort Branelor_Product_Id_STG4002 = 0xC241;
    /// <summary>
    /// The three stimulus generator ids are consecutive, 0xC241 to 0xC243, for the 2, 4 and 8
    /// models.
    /// </summary>
    public const ushort Branelor_Product_Id_STG4004 = 0xC242;
    public const ushort Branelor_Product_Id_STG4008 = 0xC243;

    /// <summary>
    /// These private constants repeat the values of the public ones under other names, so any
    /// change to an id has to be made in both sets. This set has no PCI vendor id, MC_Card id or
    /// separate Mini id.
    /// </summary>
    private const ushort BRANELOR_OLD_VENDOR_ID = 0xABCD;
    private const ushort BRANELOR_NEW_VENDOR_ID = 0x1E26;
    private const ushort BRANELOR_PRODUCT_ID_MEA21 = 0xC541;
    private const ushort BRANELOR_PRODUCT_ID_MEA21_LITE = 0xC543;
    private const ushort BRANELOR_PRODUCT_ID_MEA21_256 = 0xC545;
    private const ushort BRANELOR_PRODUCT_ID_ME2100 = 0xC546;
    private const ushort BRANELOR_PRODUCT_ID_MEA21_BETA_SCREEN = 0xC547;
    private const ushort BRANELOR_PRODUCT_ID_MEA2100_LP = 0xC548;
    private const ushort BRANELOR_PRODUCT_ID_GE2100 = 0xC54E;
    private const ushort BRANELOR_PRODUCT_ID_MEAPark = 0xC551;
    private const ushort BRANELOR_PRODUCT_ID_WPA8 = 0xC580;
    private const ushort BRANELOR_PRODUCT_ID_WPA4 = 0xC581;
    private const ushort BRANELOR_PRODUCT_ID_WPA16 = 0xC582;
    private const ushort BRANELOR_PRODUCT_ID_WPA32 = 0xC583;
    private const ushort BRANELOR_PRODUCT_ID_W2100 = 0xC588;
    private const ushort BRANELOR_PRODUCT_ID_CI4600VDI = 0xA100;
    private const ushort BRANELOR_PRODUCT_ID_MEA1060 = 0xC501;
    private const ushort BRANELOR_PRODUCT_ID_USBME256 = 0xC504;
    private const ushort BRANELOR_PRODUCT_ID_USBME128 = 0xC505;
    private const ushort BRANELOR_PRODUCT_ID_USBME64 = 0xC506;
    private const ushort BRANELOR_PRODUCT_ID_USBME32 = 0xC507;
    private const ushort BRANELOR_PRODUCT_ID_USBME16 = 0xC508;
    private const ushort BRANELOR_PRODUCT_ID_MEA256 = 0xC540;
    private const ushort BRANELOR_PRODUCT_ID_STG4002 = 0xC241;
    private const ushort BRANELOR_PRODUCT_ID_STG4004 = 0xC242;
    private const ushort BRANELOR_PRODUCT_ID_STG4008 = 0xC243;
  }
}
