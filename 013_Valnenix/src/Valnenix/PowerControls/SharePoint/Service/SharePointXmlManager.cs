/*
 * Loads SharePoint template data once per language (LCID) and answers list-field, template-name
 * and site-template lookups from it. Each public lookup first calls ProcessTemplateFiles, which
 * builds a SharePointTemplatesManager for that LCID on first use and caches it in the templates
 * dictionary. The lookup then hands the request to that cached manager. The subPath given to the
 * constructor is shared by every load. Every method logs its start and end, and logs then rethrows
 * any exception.
 */
using Valnenix.Diagnostics;
using System;
using System.Collections.Generic;

namespace Valnenix.PowerControls.SharePoint.Service
{
    internal class SharePointXmlManager
    {
        /// <summary>
        /// Cache with one manager per LCID. An entry is added only after its manager has finished
        /// processing files, so a failed load leaves no entry and the next lookup tries again.
        /// </summary>
        Dictionary<int, SharePointTemplatesManager> templates = new Dictionary<int, SharePointTemplatesManager>();
        /// <summary>
        /// Passed unchanged to every manager's ProcessTemplateFiles call, so all languages load
        /// from the same sub-path.
        /// </summary>
        int subPath;

        public SharePointXmlManager(int subPath)
        {
            this.subPath = subPath;
        }

        /// <summary>
        /// Returns the manager's fields for the list base type, or null with a warning when no
        /// manager is cached for the LCID. MethodEnd is logged in the finally block whether the
        /// call returns or throws.
        /// </summary>
        internal string LookupListBaseTypeFields(int listType, int LCID)
        {
            string method = "SharePointXmlManager.LookupListBaseTypeFields";
            Logger.MethodStart(method, new object[] { listType, LCID });

            try
            {
                // Must run before TryGetValue so that the first request for a language loads its
                // templates instead of returning null.
                ProcessTemplateFiles(LCID);

                string result = null;

                SharePointTemplatesManager manager = null;
                if (templates.TryGetValue(LCID, out manager))
                {
                    result = manager.LookupListBaseTypeFields(listType);
                }
                else
                {
                    Logger.Write(String.Format("{0} - Unable to find template manager for LCID {1}", method, LCID), System.Diagnostics.TraceLevel.Warning);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failed: {1}", method, ex.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }

        /// <summary>
        /// The parameters here are (LCID, id), in the opposite order from the other lookups, while
        /// the log records them as id and then LCID.
        /// </summary>
        internal string GetTemplateNameById(int LCID, int id)
        {
            string method = "SharePointXmlManager.GetTemplateNameById";
            Logger.MethodStart(method, new object[] { id, LCID });

            try
            {
                ProcessTemplateFiles(LCID);

                string result = null;
                SharePointTemplatesManager manager = null;
                if (templates.TryGetValue(LCID, out manager))
                {
                    // Passes only the id, because the manager chosen by LCID already fixes the
                    // language.
                    result = manager.GetTemplateNameById(id);
                }
                else
                {
                    Logger.Write(String.Format("{0} - Unable to find template manager for LCID {1}", method, LCID), System.Diagnostics.TraceLevel.Warning);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failed: {1}", method, ex.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }

        /// <summary>
        /// Only checks the cache and never loads anything. It is true only after a load for that
        /// LCID has succeeded.
        /// </summary>
        internal bool TemplatesLoadedForLCID(int LCID)
        {
            return templates.ContainsKey(LCID);
        }

        /// <summary>
        /// Works the same way as the other lookups, passing both the web template and the list type
        /// to the manager for the LCID.
        /// </summary>
        internal string LookupSiteTemplate(int webTemplate, int listType, int LCID)
        {
            string method = "SharePointXmlManager.LookupSiteTemplate";
            Logger.MethodStart(method, new object[] { webTemplate, listType, LCID });

            try
            {
                ProcessTemplateFiles(LCID);

                string result = null;
                SharePointTemplatesManager manager = null;
                if (templates.TryGetValue(LCID, out manager))
                {
                    result = manager.LookupSiteTemplate(webTemplate, listType);
                }
                else
                {
                    Logger.Write(String.Format("{0} - Unable to find template manager for LCID {1}", method, LCID), System.Diagnostics.TraceLevel.Warning);
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failed: {1}", method, ex.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }

        /// <summary>
        /// Loads each LCID lazily and at most once. Because of the containment check, the Add call
        /// below never meets a key that is already present.
        /// </summary>
        private void ProcessTemplateFiles(int LCID)
        {
            string method = "SharePointXmlManager.ProcessTemplateFiles";
            Logger.MethodStart(method, new object[] { LCID });

            try
            {
                if (!TemplatesLoadedForLCID(LCID))
                {
                    Logger.Write(String.Format("{0} - dictionary contains {1} keys", method, templates.Keys.Count), System.Diagnostics.TraceLevel.Info);

                    Logger.Write(String.Format("{0} - Processing template files", method), System.Diagnostics.TraceLevel.Info);
                    // The manager is built and filled before it is stored, so an exception from
                    // its ProcessTemplateFiles skips the Add below.
                    SharePointTemplatesManager manager = new SharePointTemplatesManager();
                    manager.ProcessTemplateFiles(LCID, subPath);
                    templates.Add(LCID, manager);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failed: {1}", method, ex.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }
    }

}
