/*
 * Holds, for one copied web, its Guid, the URL it should get at the target and its source language
 * as an int; the constructor sets all three, and each stays writable.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    class CopiedSiteInformation
    {
        public CopiedSiteInformation(Guid webId, string newTargetUrl, int sourceLanguage)
        {
            WebId = webId;
            NewTargetUrl = newTargetUrl;
            SourceLanguage = sourceLanguage;
        }

        public Guid WebId { get; set; }
        public string NewTargetUrl { get; set; }
        public int SourceLanguage { get; set; }
    }
}
