/*
 * A data-contract record of nine string members, which the target service's GetFields operations
 * return as values keyed by Guid. Every member, Overwrite, Sealed and ReadOnly included, is a
 * plain string, so values pass through as given with no parsing or checking.
 */
using System.Runtime.Serialization;

namespace Service.Types
{
  [DataContract]
  public class PCSPFieldType
  {
    [DataMember]
    public string Name;
    [DataMember]
    public string GroupName;
    [DataMember]
    public string Description;
    [DataMember]
    public string FieldXML;
    [DataMember]
    public string FeatureRootDirectory;
    [DataMember]
    public string FeatureDefaultResourceFile;
    [DataMember]
    public string Overwrite;
    [DataMember]
    public string Sealed;
    [DataMember]
    public string ReadOnly;


    /// <summary>
    /// Assigns each argument to its member in order; the parameter seald feeds Sealed and ro feeds
    /// ReadOnly.
    /// </summary>
    public PCSPFieldType(string name, string groupName, string description, string fieldXML, string featureRootDirectory, string featureDefaultResourceFile, string overwrite, string seald, string ro)
    {
      Name = name;
      GroupName = groupName;
      Description = description;
      FieldXML = fieldXML;
      FeatureRootDirectory = featureRootDirectory;
      FeatureDefaultResourceFile = featureDefaultResourceFile;
      Overwrite = overwrite;
      Sealed = seald;
      ReadOnly = ro;
    }

    /// <summary>
    /// Copies all nine members; strings are immutable, so the copy shares no changeable state with
    /// its source. A null argument throws NullReferenceException.
    /// </summary>
    public PCSPFieldType(PCSPFieldType fieldType)
    {
      Name = fieldType.Name;
      GroupName = fieldType.GroupName;
      Description = fieldType.Description;
      FieldXML = fieldType.FieldXML;
      FeatureRootDirectory = fieldType.FeatureRootDirectory;
      FeatureDefaultResourceFile = fieldType.FeatureDefaultResourceFile;
      Overwrite = fieldType.Overwrite;
      Sealed = fieldType.Sealed;
      ReadOnly = fieldType.ReadOnly;
    }
  }
}
