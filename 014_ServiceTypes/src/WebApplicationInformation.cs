/*
 * A data contract for one web application, compared and hashed by Url alone, ignoring case under
 * the current culture, so it can serve as a dictionary key or set member; ToString shows Name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Service.Types
{
  [DataContract]
  public class WebApplicationInformation
  {
    [DataMember]
    public string Name;
    [DataMember]
    public string Url;
    [DataMember]
    public List<ManagedPathInformation> Prefixes;
    [DataMember]
    public CBAState UsesClaimsAuthentication;

    public WebApplicationInformation(string name, string url, List<ManagedPathInformation> prefixes)
    {
      Name = name;
      Url = url;
      Prefixes = prefixes;
      UsesClaimsAuthentication = CBAState.No;
    }

    public WebApplicationInformation(string name, string url, List<ManagedPathInformation> prefixes, CBAState auth)
    {
      Name = name;
      Url = url;
      Prefixes = prefixes;
      UsesClaimsAuthentication = auth;
    }

    public override string ToString()
    {
      return this.Name;
    }

    /// <summary>
    /// Urls HOST and host compare equal even when Name or Prefixes differ; an argument of any other
    /// type, or null, falls back to reference equality.
    /// </summary>
    public override bool Equals(object obj)
    {
      WebApplicationInformation other = obj as WebApplicationInformation;

      if (other != null)
      { 
        return other.Url.Equals(Url, System.StringComparison.CurrentCultureIgnoreCase);
      }

      return base.Equals(obj);
    }

    /// <summary>
    /// Uses the same current-culture, case-insensitive comparison as Equals so equal instances hash
    /// alike; a null Url hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
      return Url == null ? 0 : System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(Url);
    }

    /// <summary>
    /// Runs before members are read, so a payload missing UsesClaimsAuthentication yields No,
    /// matching the three-argument constructor.
    /// </summary>
    [OnDeserializing]
    void OnDeserializing(StreamingContext streamingContext)
    {
      UsesClaimsAuthentication = CBAState.No;
    }
  }
}
