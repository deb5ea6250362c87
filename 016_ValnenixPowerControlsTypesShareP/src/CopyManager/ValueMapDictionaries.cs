namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Collections.ObjectModel;

    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint;

    internal class ValueMapDictionaries
    {
        //  The Dictionaries that contains the string and guid lookup for the object's new value.
        //  The string is generally a partial string value eg a URL value that could appear multiple times in a field or in multiple fields.
        private Dictionary<string, ValueMapData> stringMap = new Dictionary<string, ValueMapData>();
        private Dictionary<string, ValueMapData> subStringReplaceMap = new Dictionary<string, ValueMapData>();
        private Dictionary<string, ValueMapData> startsWithStringMap = new Dictionary<string, ValueMapData>();
        private Dictionary<string, ValueMapData> pathContainedInXmlHtml = new Dictionary<string, ValueMapData>();
        private Dictionary<string, ValueMapData> replaceDataInXmlHtml = new Dictionary<string, ValueMapData>();
        private Dictionary<Guid, ValueMapData> guidMap = new Dictionary<Guid, ValueMapData>();
        private Dictionary<int, int> userInfoListIdMap = new Dictionary<int, int>();

        public ValueMapDictionaries()
        {
        }

        public void AddValue(object oldValue, object newValue, AllUserDataValueMap.ReplaceFlags flags, params string[] extraStrings)
        {
            string methodName = "AllUserDataValueMap::AddValue";
            Logger.MethodStart(methodName);

            if (oldValue == null)
            {
                Logger.Fail(string.Format("{0} - oldValue is null.", methodName));
                throw new ArgumentException("oldValue cannot be null.");
            }

            if (oldValue is string)
            {

                string oldStringValue = (string)oldValue;

                // This is either for replacing source WssmySiteUrl values with target WssmySiteUrl values or with replacing /Group/Object paths for Wksp and Meetings.
                if ((flags & AllUserDataValueMap.ReplaceFlags.ReplaceSubString) == AllUserDataValueMap.ReplaceFlags.ReplaceSubString)
                {
                    if (subStringReplaceMap.ContainsKey(oldStringValue))
                    {
                        subStringReplaceMap[oldStringValue].Value = newValue;
                        subStringReplaceMap[oldStringValue].Flags = flags;
                    }
                    else
                    {
                        subStringReplaceMap.Add(oldStringValue, new ValueMapData(newValue, flags));
                    }
                }
                

                // This is for finding and replacing any item paths either in the source web or sub-webs.
                if ((flags & AllUserDataValueMap.ReplaceFlags.PathStartsWith) == AllUserDataValueMap.ReplaceFlags.PathStartsWith)
                {
                    if (startsWithStringMap.ContainsKey(oldStringValue))
                    {
                        startsWithStringMap[oldStringValue].Value = newValue;
                        startsWithStringMap[oldStringValue].Flags = flags;
                    }
                    else
                    {
                        startsWithStringMap.Add(oldStringValue, new ValueMapData(newValue, flags));
                    }
                }

                // PathContainedInXmlHtml - This is for finding and replacing URLs inside XML HTML fields like Page Content in a Publishing Page.
                if ((flags & AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml) == AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml)
                {
                    if (pathContainedInXmlHtml.ContainsKey(oldStringValue))
                    {
                        pathContainedInXmlHtml[oldStringValue].Value = newValue;
                        pathContainedInXmlHtml[oldStringValue].Flags = flags;
                    }
                    else
                    {
                        pathContainedInXmlHtml.Add(oldStringValue, new ValueMapData(newValue, flags));
                    }
                }

                // ReplaceDataInXmlHtml - This is for finding and replacing URLs/Guids inside XML HTML fields like Page Content in a Publishing Page.
                if ((flags & AllUserDataValueMap.ReplaceFlags.ReplaceDataInXmlHtml) == AllUserDataValueMap.ReplaceFlags.ReplaceDataInXmlHtml)
                {
                    if (replaceDataInXmlHtml.ContainsKey(oldStringValue))
                    {
                        replaceDataInXmlHtml[oldStringValue].Value = newValue;
                        replaceDataInXmlHtml[oldStringValue].Flags = flags;
                        replaceDataInXmlHtml[oldStringValue].ExtraStrings = extraStrings;
                    }
                    else
                    {
                        replaceDataInXmlHtml.Add(oldStringValue, new ValueMapData(newValue, flags, extraStrings));
                    }
                }

                // This is for replacing the property values where the matching, full property value is to be replaced with one new value.
                if ((((flags & AllUserDataValueMap.ReplaceFlags.ReplaceEntireValue) == AllUserDataValueMap.ReplaceFlags.ReplaceEntireValue) || ((flags & AllUserDataValueMap.ReplaceFlags.None) == AllUserDataValueMap.ReplaceFlags.None)))
                {
                    if (stringMap.ContainsKey(oldStringValue))
                    {
                        stringMap[oldStringValue].Value = newValue;
                        stringMap[oldStringValue].Flags = flags;
                    }
                    else
                    {
                        stringMap.Add(oldStringValue, new ValueMapData(newValue, flags));
                    }
                }
            }
            else if (oldValue is Guid)
            {
                Guid oldGuidValue = (Guid)oldValue;

                if (guidMap.ContainsKey(oldGuidValue))
                {
                    guidMap[oldGuidValue].Value = newValue;
                }
                else
                {
                    guidMap.Add(oldGuidValue, new ValueMapData(newValue, flags));
                }
            }

            Logger.MethodEnd(methodName);
        }

        public object GetNewValue(object oldValue, ReadOnlyCollection<string> pagesRegexLookups)
        {
            string methodName = "AllUserDataValueMap::GetNewValue";
            Logger.MethodStart(methodName);

            // If no value is found, return the original value.
            object returnValue = oldValue;

            // Newly supported XML data fields are communicated through CopyManager as Strings and not XmlNodeLists.
            // That means that regardless of whether you search for Guids or strings, all fields will be string and Xml fields will be identified by their content sense.
            // The pagesRegexLookup matches unique starts and ends of patterns that could contain URLs and Guids that need replacing.
            // This means the String and Guid dictionaries don't really need to be hit for XML fields, but it doesn't hurt as they're quick lookups.

            if (oldValue != null)
            {
                if (oldValue is string)
                {
                    // If a value replacement lookup is present and equals the oldStringValue, return the replacement parameter stringMap.
                    if (stringMap.ContainsKey((string)oldValue))
                    {
                        returnValue = stringMap[(string)oldValue].Value;
                    }
                    else
                    {
                        string parameterStringValue = (string)oldValue;

                        foreach (KeyValuePair<string, ValueMapData> lookup in subStringReplaceMap)
                        {
                            string oldStringValue = lookup.Key;
                            string newStringValue = (string)lookup.Value.Value;

                            if (parameterStringValue.Contains(oldStringValue))
                            {
                                returnValue = ((string)returnValue).Replace(oldStringValue, newStringValue);
                            }
                        }

                        foreach (KeyValuePair<string, ValueMapData> lookup in startsWithStringMap)
                        {
                            string oldStringValue = lookup.Key;
                            string newStringValue = (string)lookup.Value.Value;

                            if (parameterStringValue.StartsWith(oldStringValue, StringComparison.InvariantCultureIgnoreCase))
                            {
                                string remainderValue = parameterStringValue.Substring(oldStringValue.Length);
                                returnValue = SharePointStaticFunctions.CombineSharePointPaths(newStringValue, remainderValue);
                            }
                        }

                        if (pagesRegexLookups != null && pagesRegexLookups.Count > 0)
                        {
                            foreach (KeyValuePair<string, ValueMapData> lookup in pathContainedInXmlHtml)
                            {
                                string oldStringValue = lookup.Key;
                                string newStringValue = (string)lookup.Value.Value;

                                foreach (string regSearch in pagesRegexLookups)
                                {
                                    returnValue = GetXmlHtmlReplacedValue(regSearch, (string)returnValue, oldStringValue, newStringValue, AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml);
                                }
                            }

                            foreach (KeyValuePair<string, ValueMapData> lookup in replaceDataInXmlHtml)
                            {
                                string oldStringValue = lookup.Key;
                                string newStringValue = (string)lookup.Value.Value;
                                string[] extraStrings = lookup.Value.ExtraStrings;

                                foreach (string regSearch in pagesRegexLookups)
                                {
                                    returnValue = GetXmlHtmlReplacedValue(regSearch, (string)returnValue, oldStringValue, newStringValue, AllUserDataValueMap.ReplaceFlags.ReplaceDataInXmlHtml, extraStrings);
                                }
                            }
                        }
                    }
                }
                else if (oldValue is Guid)
                {
                    if (guidMap.ContainsKey((Guid)oldValue))
                    {
                        returnValue = guidMap[(Guid)oldValue].Value;
                    }
                }
            }

            Logger.MethodEnd(methodName);
            return returnValue;
        }

        private string GetXmlHtmlReplacedValue(string regSearch, string parameterStringValue, string oldStringValue, string newStringValue, AllUserDataValueMap.ReplaceFlags flags, params string[] extraStrings)
        {
            string returnValue = parameterStringValue;

            Regex reg = new Regex(regSearch, RegexOptions.IgnoreCase);
            MatchCollection matches = reg.Matches(parameterStringValue);

            foreach (Match match in matches)
            {
                // Walk through each match, parameter replacing Group 1 (PathOrGuidFound) for the new PathOrGuidHandled.
                string originalMatchValue = match.Groups[0].Value;
                string replaceValue = originalMatchValue;

                HashSet<string> captureGroupDone = new HashSet<string>();
                for (int ctr = 1; ctr < match.Groups.Count; ctr++)
                {
                    string currentMatchValue = match.Groups[ctr].Value;
                    string newMatchValue = currentMatchValue;

                    // Ensure only a match once gets special handling.
                    if (!string.IsNullOrEmpty(currentMatchValue) && !captureGroupDone.Contains(currentMatchValue))
                    {
                        if ((flags & AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml) == AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml)
                        {

                            if (currentMatchValue.StartsWith(oldStringValue))
                            {
                                string remainderValue = currentMatchValue.Substring(oldStringValue.Length);
                                newMatchValue = SharePointStaticFunctions.CombineSharePointPaths(newStringValue, remainderValue);
                                if (currentMatchValue.StartsWith("/") && !newMatchValue.StartsWith("/")) { newMatchValue = "/" + newMatchValue; }
                                replaceValue = replaceValue.Replace(currentMatchValue, newMatchValue);
                            }
                            else if (TopLevelSourceSiteDir != null && currentMatchValue.StartsWith(TopLevelSourceSiteDir))
                            {
                                string remainderValue = currentMatchValue.Substring(TopLevelSourceSiteDir.Length);
                                newMatchValue = SharePointStaticFunctions.CombineSharePointPaths(TopLevelTargetSiteDir, remainderValue);
                                if (currentMatchValue.StartsWith("/") && !newMatchValue.StartsWith("/")) { newMatchValue = "/" + newMatchValue; }
                                replaceValue = replaceValue.Replace(currentMatchValue, newMatchValue);
                            }
                        }
                        // The only hit will contain the item path and not the Guid as the item id, because that would be numeric, not a path.
                        else if ((flags & AllUserDataValueMap.ReplaceFlags.ReplaceDataInXmlHtml) == AllUserDataValueMap.ReplaceFlags.ReplaceDataInXmlHtml)
                        {
                            if (ctr == 1)
                            {
                                // ctr == 1 is Path or Guid, ctr == 2 is file extension.
                                replaceValue = replaceValue.Replace(currentMatchValue, newStringValue);
                            }
                            else if (ctr == 2 && extraStrings != null && extraStrings.Length >= 1)
                            {
                                replaceValue = replaceValue.Replace(currentMatchValue, extraStrings[0]);
                            }
                        }

                        // Make the replacement so we don't perform multiple replacements on the first match when there are nested matches on the same parameter.
                        captureGroupDone.Add(currentMatchValue);
                    }
                }

                returnValue = returnValue.Replace(originalMatchValue, replaceValue);
            }

            return returnValue;
        }

        public string TopLevelSourceSiteDir { get; set; }
        public string TopLevelTargetSiteDir { get; set; }

        public Dictionary<string, ValueMapData> StringMap
        {
            get { return stringMap; }
        }

        public Dictionary<Guid, ValueMapData> GuidMap
        {
            get { return guidMap; }
        }

        public Dictionary<int, int> UserInfoListIdMap
        {
            get { return userInfoListIdMap; }
        }
    }

    internal class ListServerTemplateValueMap
    {
        public ListServerTemplateValueMap(ValueMapDictionaries dictionaries)
        {
            Dictionaries = dictionaries;
        }

        public ValueMapDictionaries Dictionaries { get; set; }
    }

    internal class ValueMapData
    {
        public ValueMapData(object value, AllUserDataValueMap.ReplaceFlags flags, params string[] extraStrings)
        {
            Value = value;
            Flags = flags;
            ExtraStrings = extraStrings;
        }

        public object Value { get; set; }
        public AllUserDataValueMap.ReplaceFlags Flags { get; set; }
        public string[] ExtraStrings { get; set; }
    }
}
