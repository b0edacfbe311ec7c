using System;
using System.Xml;
using Branelor.Tools;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Additional information enclosed about the acquisiton run
  /// </summary>
  public class PropertyLabBook : Property<PropertyLabBook>
  {
    const int writeVersion = 2;
    const string name = "LabBook";
    /// <summary>
    /// This is the element name used by version 1 files, which differs only in case. It is still
    /// accepted when reading.
    /// </summary>
    const string nameV1 = "Labbook";

    /// <summary>
    /// Flag for last changed label
    /// </summary>
    public enum enValue {All,  Date, FileName, Director, Scientist, OperatorName, Department, Company,
                                StudyID,  Compound, Species, Age, Comment }
    private string date = "";
    private string fileName = "default";
    /// <summary>
    /// Director of that pharmacological study
    /// </summary>
    private string director = "";
    /// <summary>
    /// Scientist 
    /// </summary>
    private string scientist = "";
    /// <summary>
    /// Operator that conducted the study
    /// </summary>
    private string operatorName = "";
    /// <summary>
    /// Department where the study was conducted
    /// </summary>
    private string department = "";
    /// <summary>
    /// Company that requests the study
    /// </summary>
    private string company = "";       
    /// <summary>
    /// Unique id to identify the study
    /// </summary>
    private string studyID = "";
    private string compound = "";
    private string species = "";
    private string age = "";
    private string comment = "";

    /// <summary>
    /// Last changed value
    /// </summary>
    public enValue LastChangedValue {get; private set;}

    /// <summary>
    /// Date when that study was conducted
    /// </summary>
    public string Date
    {
      get { return date; }
      set
      {
        date = value;
        LastChangedValue = enValue.Date;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Log file
    /// </summary>
    public string FileName
    {
      get { return fileName; }
      set
      {
        fileName = value;
        LastChangedValue = enValue.FileName;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Director of that pharmacological study
    /// </summary>
    public string Director
    {
      get { return director; }
      set
      {
        director = value;
        LastChangedValue = enValue.Director;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Scientist 
    /// </summary>
    public string Scientist
    {
      get { return scientist; }
      set
      {
        scientist = value;
        LastChangedValue = enValue.Scientist;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Operator that conducted the study
    /// </summary>
    public string Operator
    {
      get { return operatorName; }
      set
      {
        operatorName = value;
        LastChangedValue = enValue.OperatorName;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Department where the study was conducted
    /// </summary>
    public string Department
    {
      get { return department; }
      set
      {
        department = value;
        LastChangedValue = enValue.Department;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Company that requests the study
    /// </summary>
    public string Company
    {
      get { return company; }
      set
      {
        company = value;
        LastChangedValue = enValue.Company;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Unique id to identify the study
    /// </summary>
    public string StudyID
    {
      get { return studyID; }
      set
      {
        studyID = value;
        LastChangedValue = enValue.StudyID;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Substance that was given
    /// </summary>
    public string Compound
    {
      get { return compound; }
      set
      {
        compound = value;
        LastChangedValue = enValue.Compound;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Animal kind
    /// </summary>
    public string Species
    {
      get { return species; }
      set
      {
        species = value;
        LastChangedValue = enValue.Species;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Animals age
    /// </summary>
    public string Age
    {
      get { return age; }
      set
      {
        age = value;
        LastChangedValue = enValue.Age;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Evetually comment about the study
    /// </summary>
    public string Comment
    {
      get { return comment; }
      set
      {
        comment = value;
        LastChangedValue = enValue.Comment;
        NotifyParameterChange();
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public PropertyLabBook()
    {
      // Runs every setter, so each one raises a change notice during construction.
      Reset();
    }

    /// <summary>
    /// Reset all labbook entries to default
    /// </summary>
    public override void Reset()
    {
      Date = ""; 
      FileName = "default"; 
      Director = ""; 
      Scientist = ""; 
      Operator = ""; 
      Department = ""; 
      Company = ""; 
      StudyID = ""; 
      Compound = ""; 
      Species = ""; 
      Age = ""; 
      Comment = "";
    }


    /// <summary>
    /// Makes a deep copy of parameter property.
    /// </summary>
    /// <param name="property">Property from which the values are copied</param>
    /// <param name="notify">Flag whether to notify all attached views</param>
    public override void DeepCopy(PropertyLabBook property, bool notify)
    {
      var oldNotify = Notify;
      Notify = false;

      // Every setter raises a notice. With Notify off, only the final NotifyParameterChange
      // reports, using All.
      Age = String.Copy(property.Age);
      Comment = String.Copy(property.Comment);
      Company = String.Copy(property.Company);
      Compound = String.Copy(property.Compound);
      Date = String.Copy(property.Date);
      Department = String.Copy(property.Department);
      Director = String.Copy(property.Director);
      FileName = String.Copy(property.FileName);
      Operator = String.Copy(property.Operator);
      Scientist = String.Copy(property.Scientist);
      Species = String.Copy(property.Species);
      StudyID = String.Copy(property.StudyID);
      // Version is copied so the copy keeps the format it was read from.
      Version = property.Version;
      LastChangedValue = enValue.All;
      Notify = notify;
      NotifyParameterChange();

      // Restores the caller's notification state.
      Notify = oldNotify;
    }

    /// <summary>
    /// Deep copies a property, both instances have the same settings.
    /// </summary>
    /// <returns>Copy of current PropertyLabBook</returns>
    public override PropertyLabBook DeepCopy()
    {
      var property = new PropertyLabBook();
      // The new instance is already reset, and notify false keeps the copy silent.
      property.DeepCopy(this, false);
      return property;
    }




    /// <summary>
    /// Stores the device settings in the xml structure to the output device (writer).
    /// </summary>
    /// <param name="writer">XML output device</param>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      writer.WriteElementString("Date", date);
      writer.WriteElementString("FileName", fileName);
      writer.WriteElementString("Director", director);
      writer.WriteElementString("Scientist", scientist);
      writer.WriteElementString("Operator", operatorName);
      writer.WriteElementString("Department", department);
      writer.WriteElementString("Company", company);
      writer.WriteElementString("StudyID", studyID);
      writer.WriteElementString("Compound", compound);
      writer.WriteElementString("Species", species);
      writer.WriteElementString("Age", age);
      writer.WriteElementString("Comment", comment);

      writer.WriteEndElement();
    }


    /// <summary>
    /// Reads the device settings in the xml structure to the input device (reader).
    /// </summary>
    /// <param name="reader">XML input device</param>
    public void Read(XmlReader reader)
    {
      Notify = false;
      // Reset first, so fields absent from the file keep their defaults rather than stale values.
      Reset();
      reader.Read();

      reader.IsStartElement();

      if ((nameV1 == reader.Name) || (name == reader.Name))
      {
        var versionAttribute = reader.GetAttribute("Version");
        // Version 1 files have no Version attribute.
        if (null == versionAttribute)
          Version = 1;
        else
          Version = int.Parse(versionAttribute);
      }  
      else
        throw (new FieldAccessException("Cannot read LabBook info from settings file."));


      while (true == reader.Read())
      {
        // The loop stops at the closing tag whose spelling matches the version. A version 1 file
        // must end with "Labbook" and a later file with "LabBook".
        if (((XmlNodeType.EndElement == reader.NodeType) && (((1 == Version) && (reader.Name == nameV1)) ||
                                                             ((Version > 1) && (reader.Name == name)))))
          break;
        // Empty elements are skipped, so those fields keep their Reset defaults.
        if ((XmlNodeType.Element == reader.NodeType) && (!reader.IsEmptyElement))
        {
          // Writes go to the backing fields so that no change notices are raised. ReadString moves
          // the reader to the element's end tag.
          if ("Date" == reader.Name)
            date = reader.ReadString();

          if ("FileName" == reader.Name)
            fileName = reader.ReadString();

          if ("Director" == reader.Name)
            director = reader.ReadString();

          if ("Scientist" == reader.Name)
            scientist = reader.ReadString();

          if ("Operator" == reader.Name)
            operatorName = reader.ReadString();

          if ("Department" == reader.Name)
            department = reader.ReadString();

          if ("Company" == reader.Name)
            company = reader.ReadString();

          if ("StudyID" == reader.Name)
            studyID = reader.ReadString();

          if ("Compound" == reader.Name)
            compound = reader.ReadString();

          if ("Species" == reader.Name)
            species = reader.ReadString();

          if ("Age" == reader.Name)
            age = reader.ReadString();

          if ("Comment" == reader.Name)
            comment = reader.ReadString();
        }
      }

      // Notification is turned back on regardless of its state before Read.
      Notify = true;
    }
  }
}
