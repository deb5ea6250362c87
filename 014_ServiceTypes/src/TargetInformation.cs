/*
 * A data contract carrying what GetTargetInformation reports about a target: version numbers,
 * template id, lock flags, web applications, features and claims support state. Three constructors
 * each extend the previous one by an argument or two. An OnDeserializing hook sets defaults for
 * the members a payload may lack, since deserialization does not use these constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Service.Types
{
  [DataContract]
  public class TargetInformation
  {
    /// <summary>
    /// The first seven members carry explicit Order values; DataContractSerializer writes members
    /// without an Order first, so the unordered members below come before these on the wire.
    /// </summary>
    [DataMember(Order = 1, IsRequired = false)]
    public Version SharePointVersion;
    [DataMember(Order = 2, IsRequired = false)]
    public Version SharePointBuildVersion;
    [DataMember(Order = 3, IsRequired = false)]
    public long SharePointDataBaseVersion;
    [DataMember(Order = 4, IsRequired = false)]
    public int WebTemplateId;
    [DataMember(Order = 5, IsRequired = false)]
    public bool siteLockReadOnly;
    [DataMember(Order = 6, IsRequired = false)]
    public bool siteLockReadLocked;
    [DataMember(Order = 7, IsRequired = false)]
    public bool siteLockWriteLocked;

    [DataMember]
    public List<WebApplicationInformation> WebApplications;
    [DataMember]
    public Dictionary<Guid, string> Features;
    [DataMember]
    public bool BlockEditForRecordsCenter;
    /// <summary>
    /// The wire name siteHasClaimsBasedAuthorisationSupport differs from the field name; renaming
    /// the field leaves the contract unchanged, but changing Name would stop matching payloads that
    /// use the old spelling.
    /// </summary>
    [DataMember(Name = "siteHasClaimsBasedAuthorisationSupport")]
    public CBAState siteHasClaimsBasedAuthenticationSupport;
    [DataMember]
    public WebApplicationInformation SiteWebApplication;
    /// <summary>
    /// Stays 0 unless the thirteen-argument constructor or a payload sets it.
    /// </summary>
    [DataMember]
    public int CompatibilityLevel;

    /// <summary>
    /// Ten-argument form: claims support starts as Unknown and SiteWebApplication as null.
    /// </summary>
    public TargetInformation(Version sharepointVersion, Version sharePointBuildVersion, long sharePointDataBaseVersion, int webTemplateId, bool siteLockReadOnly, bool siteLockReadLocked, bool siteLockWriteLocked, List<WebApplicationInformation> webApplications, Dictionary<Guid, string> features, bool blockEditForRecordsCenter)
    {
      SharePointVersion = sharepointVersion;
      SharePointBuildVersion = sharePointBuildVersion;
      SharePointDataBaseVersion = sharePointDataBaseVersion;
      WebTemplateId = webTemplateId;
      this.siteLockReadOnly = siteLockReadOnly;
      this.siteLockReadLocked = siteLockReadLocked;
      this.siteLockWriteLocked = siteLockWriteLocked;
      siteHasClaimsBasedAuthenticationSupport = CBAState.Unknown;
      WebApplications = webApplications;
      Features = features;
      BlockEditForRecordsCenter = blockEditForRecordsCenter;
      SiteWebApplication = null;
    }

    /// <summary>
    /// Adds claims support state and the site's own web application; CompatibilityLevel keeps its
    /// default of 0.
    /// </summary>
    public TargetInformation(Version sharepointVersion, Version sharePointBuildVersion, long sharePointDataBaseVersion, int webTemplateId, bool siteLockReadOnly, bool siteLockReadLocked, bool siteLockWriteLocked, List<WebApplicationInformation> webApplications, Dictionary<Guid, string> features, bool blockEditForRecordsCenter, CBAState siteHasClaimsBasedAuthenticationSupport, WebApplicationInformation siteWebApplication)
    {
      SharePointVersion = sharepointVersion;
      SharePointBuildVersion = sharePointBuildVersion;
      SharePointDataBaseVersion = sharePointDataBaseVersion;
      WebTemplateId = webTemplateId;
      this.siteLockReadOnly = siteLockReadOnly;
      this.siteLockReadLocked = siteLockReadLocked;
      this.siteLockWriteLocked = siteLockWriteLocked;
      this.siteHasClaimsBasedAuthenticationSupport = siteHasClaimsBasedAuthenticationSupport;
      WebApplications = webApplications;
      Features = features;
      BlockEditForRecordsCenter = blockEditForRecordsCenter;
      SiteWebApplication = siteWebApplication;
    }

    public TargetInformation(Version sharepointVersion, Version sharePointBuildVersion, long sharePointDataBaseVersion, int webTemplateId, bool siteLockReadOnly, bool siteLockReadLocked, bool siteLockWriteLocked, List<WebApplicationInformation> webApplications, Dictionary<Guid, string> features, bool blockEditForRecordsCenter, CBAState siteHasClaimsBasedAuthenticationSupport, WebApplicationInformation siteWebApplication, int compatibilityLevel)
    {
      SharePointVersion = sharepointVersion;
      SharePointBuildVersion = sharePointBuildVersion;
      SharePointDataBaseVersion = sharePointDataBaseVersion;
      WebTemplateId = webTemplateId;
      this.siteLockReadOnly = siteLockReadOnly;
      this.siteLockReadLocked = siteLockReadLocked;
      this.siteLockWriteLocked = siteLockWriteLocked;
      this.siteHasClaimsBasedAuthenticationSupport = siteHasClaimsBasedAuthenticationSupport;
      WebApplications = webApplications;
      Features = features;
      BlockEditForRecordsCenter = blockEditForRecordsCenter;
      SiteWebApplication = siteWebApplication;
      CompatibilityLevel = compatibilityLevel;
    }

    /// <summary>
    /// DataContractSerializer does not run constructors, so this hook runs before any member is
    /// read and supplies the values kept when a payload omits a member.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext streamingContext)
    {
      // A payload without this member yields No, whereas the ten-argument constructor starts it at
      // Unknown.
      siteHasClaimsBasedAuthenticationSupport = CBAState.No;
      SiteWebApplication = null;
      CompatibilityLevel = 0;
    }
  }
}
