/*
 * Maps values found at a copy source to their replacements. General mappings live in one
 * ValueMapDictionaries. Mappings that apply only to lists of a given SharePointListServerTemplate
 * live in a separate ValueMapDictionaries for each template, created on first use. Each AddValue
 * overload writes to one of these, and the matching GetNewValue reads it back, passing along the
 * regex patterns given at construction. The user-info id map and the top-level site directories
 * belong to the general dictionaries only.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;

    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    
    internal class AllUserDataValueMap
    {
        #region Nested Types
        
        /// <summary>
        /// Bits combine with |. For a string key, ValueMapDictionaries.AddValue stores the entry in
        /// the map of each set bit, so ReplaceSubString | PathStartsWith (0x0006) fills both the
        /// substring map and the starts-with map. Guid keys go to the Guid map whatever the flags.
        /// </summary>
        [Flags]
        public enum ReplaceFlags
        {
            None = 0x0000,
            ReplaceEntireValue = 0x0001,
            ReplaceSubString = 0x0002,
            PathStartsWith = 0x0004,
            PathContainedInXmlHtml = 0x0008,
            ReplaceDataInXmlHtml = 0x0010,
        }

        #endregion Nested Types

        //  The Dictionaries that contains the string and guid lookup for the object's new value.
        //  The string is generally a partial string value eg a URL value that could appear multiple times in a field or in multiple fields.
        private ValueMapDictionaries dictionaries = new ValueMapDictionaries();

        // This is used to assist lists like Calendars where values like Recurring Meetings are mapped to the meeting instances.
        private Dictionary<SharePointListServerTemplate, ListServerTemplateValueMap> listServerTemplateMap = new Dictionary<SharePointListServerTemplate, ListServerTemplateValueMap>();
        /// <summary>
        /// Regex patterns applied to string values when the XML/HTML maps are looked up; when this
        /// is null or empty, those maps are not consulted at all.
        /// </summary>
        private ReadOnlyCollection<string> pagesRegexLookups;

        public AllUserDataValueMap(ReadOnlyCollection<string> pagesRegexLookups)
        {
            this.pagesRegexLookups = pagesRegexLookups;
        }

        public object GetNewValue(Object oldValue)
        {
            string methodName = "AllUserDataValueMap::GetNewValue";
            Logger.MethodStart(methodName);

            // For a string, an exact key match wins outright; otherwise substring replacement,
            // starts-with path rebasing and the regex XML/HTML passes are applied in turn. A Guid
            // needs an exact match, and null or any other type comes back unchanged.
            object returnValue = dictionaries.GetNewValue(oldValue, pagesRegexLookups);

            Logger.MethodEnd(methodName);

            return returnValue;
        }

        public void AddValue(Object oldValue, Object newValue, ReplaceFlags flags)
        {
            string methodName = "AllUserDataValueMap::AddValue";
            Logger.MethodStart(methodName);

            dictionaries.AddValue(oldValue, newValue, flags);

            Logger.MethodEnd(methodName);
        }

        public void AddValue(Object oldValue, Object newValue, ReplaceFlags flags, params string[] extraStrings)
        {
            string methodName = "AllUserDataValueMap::AddValue";
            Logger.MethodStart(methodName);

            dictionaries.AddValue(oldValue, newValue, flags, extraStrings);

            Logger.MethodEnd(methodName);
        }

        public void AddValue(Object oldValue, Object newValue, ReplaceFlags flags, SharePointListServerTemplate listServerTemplate, params string[] extraStrings)
        {
            string methodName = "AllUserDataValueMap::AddValue";
            Logger.MethodStart(methodName);

            // Checked here so that a null key throws before an empty dictionaries entry is created
            // for the template.
            if (oldValue == null)
            {
                Logger.Fail(string.Format("{0} - oldValue is null.", methodName));
                throw new ArgumentException("oldValue cannot be null.");
            }

            if (listServerTemplateMap.ContainsKey(listServerTemplate))
            {
                listServerTemplateMap[listServerTemplate].Dictionaries.AddValue(oldValue, newValue, flags, extraStrings);
            }
            else
            {
                listServerTemplateMap.Add(listServerTemplate, new ListServerTemplateValueMap(new ValueMapDictionaries()));
                listServerTemplateMap[listServerTemplate].Dictionaries.AddValue(oldValue, newValue, flags, extraStrings);
            }

            Logger.MethodEnd(methodName);
        }

        public object GetNewValue(Object oldValue, SharePointListServerTemplate listServerTemplate)
        {
            string methodName = "AllUserDataValueMap::GetNewValue";
            Logger.MethodStart(methodName);

            // If no value is found, return the original value.
            object returnValue = oldValue;

            // An unknown template is logged as a failure but not thrown. oldValue comes back
            // unchanged, and ContainsValueMapForListServerTemplate tells the two cases apart.
            if (!listServerTemplateMap.ContainsKey(listServerTemplate))
            {
                Logger.Fail(string.Format("{0} - Doesn't contain the '{1}' listServerTemplate.", methodName, listServerTemplate));
            }
            else
            {
                returnValue = listServerTemplateMap[listServerTemplate].Dictionaries.GetNewValue(oldValue, pagesRegexLookups);
            }

            Logger.MethodEnd(methodName);
            return returnValue;
        }

        public bool ContainsValueMapForListServerTemplate(SharePointListServerTemplate listServerTemplate)
        {
            string methodName = "AllUserDataValueMap::ContainsValueForListServerTemplate";
            Logger.MethodStart(methodName);

            bool returnValue = false;

            if (listServerTemplateMap.ContainsKey(listServerTemplate))
            {
                returnValue = true;
            }

            Logger.MethodEnd(methodName);
            return returnValue;
        }

        public void AddValue(Object oldValue, Object newValue)
        {
            string methodName = "AllUserDataValueMap::AddValue";
            Logger.MethodStart(methodName);

            // For a string key, ReplaceEntireValue fills only the exact-match map, so this mapping
            // applies only when the whole looked-up string equals oldValue.
            AllUserDataValueMap.ReplaceFlags flags = AllUserDataValueMap.ReplaceFlags.ReplaceEntireValue;
            AddValue(oldValue, newValue, flags);

            Logger.MethodEnd(methodName);
        }

        public void AddUserInfoListIdValue(int oldUserInfoId, int newUserInfoId)
        {
            // A repeated old id overwrites the earlier mapping.
            if (!dictionaries.UserInfoListIdMap.ContainsKey(oldUserInfoId))
            {
                dictionaries.UserInfoListIdMap.Add(oldUserInfoId, newUserInfoId);
            }
            else
            {
                dictionaries.UserInfoListIdMap[oldUserInfoId] = newUserInfoId;
            }
        }

        public int GetUserInfoListIdValue(int oldUserInfoId)
        {
            // Unmapped ids pass through unchanged, e.g. 7 with no entry returns 7.
            int returnValue = oldUserInfoId;

            if (dictionaries.UserInfoListIdMap.ContainsKey(oldUserInfoId))
            {
                returnValue = dictionaries.UserInfoListIdMap[oldUserInfoId];
            }

            return returnValue;
        }
 
        /// <summary>
        /// Clears all key and string value pairs from the dictionaries.
        /// </summary>
        public void Clear()
        {
            // Only these three maps of the general dictionaries are emptied. The substring,
            // starts-with and XML/HTML maps, and every per-template dictionaries entry, keep their
            // contents.
            dictionaries.StringMap.Clear();
            dictionaries.GuidMap.Clear();
            dictionaries.UserInfoListIdMap.Clear();
        }

        /// <summary>
        /// Used by the XML/HTML path rewrite: a captured path that does not start with the mapped
        /// key but does start with this directory has it swapped for TopLevelTargetSiteDir. This
        /// class sets it only on the general dictionaries; the template dictionaries it creates
        /// start with null, which skips this fallback.
        /// </summary>
        public string TopLevelSourceSiteDir
        {
            get { return dictionaries.TopLevelSourceSiteDir; }
            set { dictionaries.TopLevelSourceSiteDir = value; }
        }

        public string TopLevelTargetSiteDir
        {
            get { return dictionaries.TopLevelTargetSiteDir; }
            set { dictionaries.TopLevelTargetSiteDir = value; }
        }
    }
}
