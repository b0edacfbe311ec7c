using System;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.Settings
{
  /// <summary>
  /// EventArgs for incoming ScannerData.
  /// </summary>
  public class ScannerDataEventArgs : EventArgs
  {
    /// <summary>
    /// Incoming string without parsing.
    /// </summary>
    public string Data { get; set; }

    /// <summary>
    /// DataType of the incoming message.
    /// </summary>
    public enScannerDataType DataType { get; set; }

    /// <summary>
    /// Payload of DataType.
    /// </summary>
    public IScannerDataObject Payload { get; set; }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    public ScannerDataEventArgs(string data, enScannerDataType dataType, IScannerDataObject payload)
    {
      Data = data;
      DataType = dataType;
      Payload = payload;
    }
  }

  /// <summary>
  /// Reports a scanner connect or disconnect with its address and the outcome.
  /// </summary>
  public class DisConnectedScannerEventArgs : EventArgs
  {
    public string MacAddress { get; set; }

    public enDisOrConnect DisOrConnect { get; set; }

    public ResultTuple Result { get; set; }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    public DisConnectedScannerEventArgs(ResultTuple result, string macAddress, enDisOrConnect disOrConnect)
    {
      MacAddress = macAddress;
      DisOrConnect = disOrConnect;
      Result = result;
    }
  }

  /// <summary>
  /// Class for Headstage payload.
  /// </summary>
  public class ScannerDataHeadstage : IScannerDataObject
  {
    public string HeadstageSerialNumber { get; set; }
  }

  /// <summary>
  /// Class for Plate payload.
  /// </summary>
  public class ScannerDataPlate : IScannerDataObject
  {
    public string PlateSerialNumber { get; set; }
    public string PlateTypeID { get; set; }
  }

  /// <summary>
  /// Class for test payload.
  /// </summary>
  public class ScannerDataTest : IScannerDataObject
  {
    public string Testdata { get; set; }
  }

  /// <summary>
  /// Class to represent unreadable datatypes.
  /// </summary>
  public class ScannerDataUnidentified : IScannerDataObject
  {
    public string PayloadPlaceholder { get; set; }
  }
}
