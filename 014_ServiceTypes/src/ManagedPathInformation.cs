/*
 * Holds a managed path name and its type. It renders the name as a slash-delimited path, and for
 * ExplicitInclusion paths it splits the name into a parent part and a last segment.
 */
using System;
using System.Runtime.Serialization;

namespace Service.Types
{
    [DataContract]
    public class ManagedPathInformation
    {
         [DataMember]
        public String Name;

         [DataMember]
        public ManagedPathType PathType;

        public ManagedPathInformation(string name, ManagedPathType pathType)
        {
            Name = name;
            this.PathType = pathType;
        }

        public override string ToString()
        {
            // Example: "sites" of any other type gives "/sites/", ExplicitInclusion "team/alpha"
            // gives "/team/alpha", and an empty name gives "/".
            String path = "/" + Name;
            if (!String.IsNullOrEmpty(Name) && PathType != ManagedPathType.ExplicitInclusion)
            {
                path += "/";
            }
            return path;
        }

        public String GetPathDirName()
        {
            String path = Name.Trim(new char[] { '/' });
            // For "/team/alpha/" the trim gives "team/alpha" and the parent "team"; a single
            // segment gives "", and other types return the whole trimmed name.
            if (PathType == ManagedPathType.ExplicitInclusion)
            {
                int index = path.LastIndexOf('/');
                if (index > 0)
                {
                    path = path.Substring(0, index);
                }
                else
                {
                    path = "";
                }
            }
            return path;
        }

        public String GetPathLeafName()
        {
            String path = "";
            // Other types return ""; "team/alpha" gives "alpha", and a single segment is returned
            // whole.
            if (PathType == ManagedPathType.ExplicitInclusion)
            {
                path = this.Name.Trim(new char[] { '/' });
                int index = path.LastIndexOf('/');
                if (index > 0)
                {
                    path = path.Substring(index + 1, path.Length - index - 1);
                }
            }
            return path;
        }
    }
}
