/*
 * Keeps the code scanner's last used connection in an XML file in the roaming folder. The value is
 * held in LastUsedMacAddress, which automatic detection fills with a COM port name. The
 * constructor fixes the file path and writes a default file if none exists.
 * FillPropertiesWithInfosFromFile then reads the stored value. If none was found, it looks for a
 * connected scanner through WMI by comparing each serial device's hardware IDs with
 * ScannerIdentifier, and reports the outcome through EvtSetLastUsedMacAddressAutomatically.
 * Reading understands file versions 1 to 5; writing always produces version 5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Xml;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.Settings
{
  public class CodeScannerSettings
  {
    /// <summary>
    /// Success is false and NewMacAddress null when detection found no matching scanner.
    /// </summary>
    public class SetLastUsedMacAddressAutomaticallyEventArgs : EventArgs
    {
      public string NewMacAddress { get; set; }
      public bool Success { get; set; }

      public SetLastUsedMacAddressAutomaticallyEventArgs(string newMacAddress, bool success)
      {
        NewMacAddress = newMacAddress;
        Success = success;
      }
    }
    
    public class PlateIdChangedEventArgs : EventArgs
    {
      public string NewPlateId { get; set; }

      public PlateIdChangedEventArgs(string newPlateId)
      {
        NewPlateId = newPlateId;
      }
    }

    /// <summary>
    /// Hardware ID parts a device must show to count as the scanner: vendor and product text
    /// contained in the ID, and an exact revision.
    /// </summary>
    private class CodeScannerIdentifier
    {
      public string VendorId;
      public string ProductId;
      public string Revision;

      public CodeScannerIdentifier(string vendorId, string productId, string revision)
      {
        VendorId = vendorId;
        ProductId = productId;
        Revision = revision;
      }
    }

    private const int writeVersion = 5;
    private const string name = "CodeScannerSettings";
    private string settingsFilepath;

    /// <summary>
    /// Detection tests these entries in order and accepts a device that matches any of them.
    /// </summary>
    private static readonly List<CodeScannerIdentifier> ScannerIdentifier = new List<CodeScannerIdentifier>
    {
      new CodeScannerIdentifier("1EAB", "1306", "0200")
    };

    public event Action<SetLastUsedMacAddressAutomaticallyEventArgs> EvtSetLastUsedMacAddressAutomatically;
    
    public string LastUsedMacAddress { get; set; }

    /// <summary>
    /// Version read from the file; ReadInternal uses it to decide which element carries the
    /// address.
    /// </summary>
    public int FileVersion { get; private set; }
    

    public static string SelectMacAddressString = "Select a mac address";

    /// <summary>
    /// The file name is appended to the roaming folder path as is, with no separator inserted. A
    /// missing file is created at once with an empty address, since LastUsedMacAddress is still
    /// null here.
    /// </summary>
    public CodeScannerSettings()
    {
      string path = DefinedPaths.RoamingFolder();
    
      path += "CodeScannerSettings.xml";

      settingsFilepath = path;

      if (!File.Exists(path))
      {
        SaveSettingsInFile();
      }

    }

    ~CodeScannerSettings()
    {
    }

    /// <summary>
    /// Nodes are scanned until the CodeScannerSettingsTest root is reached. Any exception, from a
    /// missing file to a wrong inner element name, is caught and ends the read at that point.
    /// </summary>
    public void FillPropertiesWithInfosFromFile()
    {
      try
      {
        using (var reader = XmlReader.Create(settingsFilepath))
        {
          while (reader.Read())
          {
            if (reader.Name == "CodeScannerSettingsTest")
            {
              ReadVersionAndInternal(reader);
              break;
            }
          }

          reader.Close();
        }
      }
      catch (Exception)
      {
      }
      
      // Detection runs only when no address was read, and if it fails an empty string becomes
      // null. Example: a version 5 file with an empty address and no scanner attached leaves the
      // property null and raises the event with Success false.
      if (string.IsNullOrEmpty(LastUsedMacAddress) && !SetLastUsedPortByVendorIDProductIDAndRevision().IsOK())
      {
        LastUsedMacAddress = null;
      }
    }

    private ResultTuple SetLastUsedPortByVendorIDProductIDAndRevision()
    {
      string connectedPort = GetPortWithConnectedScannerByHardwareID();
      if (connectedPort == null)
      {
        EvtSetLastUsedMacAddressAutomatically?.Invoke(new SetLastUsedMacAddressAutomaticallyEventArgs(null, false));
        return ResultTuple.CreateFailTuple("No device connected that matches the requirements.");
      }
      LastUsedMacAddress = connectedPort;
      EvtSetLastUsedMacAddressAutomatically?.Invoke(new SetLastUsedMacAddressAutomaticallyEventArgs(connectedPort, true));
      return ResultTuple.CreateOkTuple();
    }

    public static string GetPortWithConnectedScannerByHardwareID()
    {
      // WMI query for Plug and Play devices whose name contains a port part such as "(COM3)".
      string searchString = $"SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%)'";

      using (var searcher = new ManagementObjectSearcher(searchString))
      {
        //collection that contains information about all recognized serial ports
        var collection = searcher.Get();
        foreach (var obj in collection)
        {
          var fullPortName = obj["Name"].ToString(); 
          // Shortens a name like "USB Serial Device (COM7)" to "COM7"; without a match, the full
          // device name is returned.
          Match port = Regex.Match(fullPortName, "COM[0-9]{1,2}");
          if (port.Success)
          {
            fullPortName = port.Captures[0].Value;
          }
          if (obj["HardwareID"] is string[] hardwareIDs)
          {
            foreach (var hardwareID in hardwareIDs)
            {
              // Only hardware IDs with a revision part are examined. The revision is everything
              // after "&REV_", so "...&REV_0100" gives "0100". An ID with "&REV" but no "&REV_"
              // keeps "Unknown Revision" and cannot match.
              if (hardwareID.Contains("&REV"))
              {
                string rev = "Unknown Revision";
                int revPos = hardwareID.IndexOf("&REV_");
                if (revPos != -1)
                {
                  rev = hardwareID.Substring(revPos+5);
                }

                foreach (var pair in ScannerIdentifier)
                {
                  // Vendor and product only need to appear somewhere in the ID, while the revision
                  // must be equal; the first matching device wins.
                  if (hardwareID.Contains(pair.VendorId) && hardwareID.Contains(pair.ProductId) && rev == pair.Revision)
                  {
                    return fullPortName; //port of connected scanner has been found
                  }
                }
              }

            }
          }
        }
      }
      // Null means no serial device matched.
      return null;
    }

    /// <summary>
    /// Writes the whole file anew, with a CodeScannerSettingsTest root around the versioned
    /// CodeScannerSettings element. Write errors are caught and ignored, so the file may be left
    /// unwritten.
    /// </summary>
    public void SaveSettingsInFile()
    {
      try
      {
        XmlWriterSettings writerSettings = new XmlWriterSettings();
        writerSettings.Indent = true;

        using (XmlWriter writer = XmlWriter.Create(settingsFilepath, writerSettings))
        {
          writer.WriteStartDocument();
          writer.WriteStartElement("CodeScannerSettingsTest");
          WriteInternal(writer);
          writer.WriteEndElement();
          writer.WriteEndDocument();
          writer.Close();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Copies only LastUsedMacAddress; FileVersion stays as it was read.
    /// </summary>
    public void Copy(CodeScannerSettings source)
    {
      LastUsedMacAddress = source.LastUsedMacAddress;
    }

    private void WriteInternal(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      // A null address is written as an empty value.
      writer.WriteElementString("LastUsedMacAddress", LastUsedMacAddress ?? "");
      writer.WriteEndElement();
    }

    private void ReadVersionAndInternal(XmlReader reader)
    {
      // Called with the reader on the root element. Read moves to the next node, and
      // IsStartElement skips whitespace to the inner element, whose name must be
      // CodeScannerSettings or a FieldAccessException is thrown.
      reader.Read();
      reader.IsStartElement();
      int fileVersion;
      if (name == reader.Name)
        fileVersion = int.Parse(reader.GetAttribute("Version"));
      else
        throw new FieldAccessException("Cannot read CodeScannerSettings from settings file.");
      FileVersion = fileVersion;
      ReadInternal(reader);
    }

    /// <summary>
    /// Reads until the CodeScannerSettings end element, ignoring empty elements. Only versions 1,
    /// 2, 3 and 5 take the address from LastUsedMacAddress. A version 4 file, or any other version,
    /// leaves it unchanged. The other element names listed are accepted and skipped.
    /// </summary>
    private void ReadInternal(XmlReader reader)
    {
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == name))
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if (FileVersion == 2 || FileVersion == 1)
          {
            if ("EnableScanner" == reader.Name)
            {
            }
            else if ("LastUsedMacAddress" == reader.Name)
            {
              LastUsedMacAddress = reader.ReadString();
            }
            else if ("IsRequired" == reader.Name)
            {
            }
          }
          else if (FileVersion == 3)
          {
            if (("IsScannerConnected" == reader.Name))
            {
            }
            else if ("LastUsedMacAddress" == reader.Name)
            {
              LastUsedMacAddress = reader.ReadString();
            }
            else if ("IsRequired" == reader.Name)
            {
            }
          }
          else if (FileVersion == 4)
          {
            if ("LastUsedPort" == reader.Name)
            {
            }
            else if ("IsRequired" == reader.Name)
            {
            }
          }
          else if (FileVersion == 5)
          {
            if ("LastUsedMacAddress" == reader.Name)
            {
              LastUsedMacAddress = reader.ReadString();
            }
            else if ("IsRequired" == reader.Name)
            {
            }
          }
        }
      }
    }
  }
}
