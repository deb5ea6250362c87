/*
 * Checks forms-based logins against the ASP.NET membership providers bound to a SharePoint web
 * application's forms-mode zones, and builds the login and owner name strings used when creating a
 * site. Behaviour splits on the SharePoint major version: above 12, the claims provider settings
 * are read by reflection and looked up by property name at run time, while version 12 reads
 * SPIisSettings directly. GetFBAIisSettings gathers the forms-mode zones that ValidateFBAUser
 * searches and that WebAppSupportsFormsOrClaimsAuthentication counts on version 12. The two name
 * builders consult that method for the Windows case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using Microsoft.SharePoint.Administration;
using Service.Types;
using System.Reflection;
using Valnenix.Diagnostics;
using System.Diagnostics;
using System.Configuration;

namespace Valnenix.PowerControls.SharePoint.Service
{
    class CBAAuthenticator
    {

            #region Internal Methods
        /// <summary>
        /// Tries each forms-mode zone in turn and stops at the first whose membership provider
        /// accepts the login and password, returning Success with that provider's name and the
        /// zone's incoming URL. Zones whose provider name is null or not registered in
        /// Membership.Providers are skipped. If none match, including when there are no forms
        /// zones, the result is ManageableFailure with both outputs left empty.
        /// </summary>
        internal static CBAValidationResult ValidateFBAUser(Version sharePointVersion,
            SPWebApplication webApp,
            string login,
            string password,
            out string providerNameOut,
            out string alternateUrlOut)
        {
            string className = "CBAAuthenticator.ValidateFBAUser";

            Logger.MethodStart(className);
            try
            {
                // Assigned up front so both out parameters hold a value on every return path, not
                // just the success one.
                providerNameOut = String.Empty;
                alternateUrlOut = String.Empty;

                // Iterating through each url zone to find the provider name from which the
                // supplied login name, originates. 
                foreach (KeyValuePair<SPUrlZone, SPIisSettings> keyValuePair in GetFBAIisSettings(webApp))
                {
                    // Iterate through the providers for this zone until we find a match
                    string providerName = GetFormsClaimsMembershipProviderName(sharePointVersion, keyValuePair.Value);
                    MembershipProvider provider = (providerName == null) ? null : System.Web.Security.Membership.Providers[providerName];
                    // An exception from ValidateUser is not treated as a failed login; it reaches
                    // the handler below, which logs it and rethrows.
                    if ((provider != null) && (provider.ValidateUser(login, password)))
                    {
                        alternateUrlOut = GetAlternateUrlForZone(keyValuePair.Key, webApp);
                        providerNameOut = providerName;
                        return CBAValidationResult.Success;
                    }
                }
                return CBAValidationResult.ManageableFailure;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Returns the incoming URL of the first alternate URL mapped to the zone, or an empty
        /// string when the zone has none, so a successful validation can still report an empty URL.
        /// </summary>
        static string GetAlternateUrlForZone(SPUrlZone urlZone, SPWebApplication webApp)
        {
            foreach (SPAlternateUrl alternateUrl in webApp.AlternateUrls)
            {
                if (alternateUrl.UrlZone == urlZone)
                {
                    return alternateUrl.IncomingUrl;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Windows users get a claims-encoded name only above version 12 when the web app uses
        /// claims; otherwise the name is unchanged. Forms users always get their provider prefix.
        /// Example: formsProviderName "fba" and userName "bob" give "fba:bob" on version 12, and on
        /// a later version with the default membership provider named "claims" they give
        /// "claims:0#.f|fba|bob". Any other authentication type returns userName as given.
        /// </summary>
        internal static string CreateUserLoginString(string userName,
            SPWebApplication webApp,
            CreateSiteAuthenticationType authenticationType,
            Version sharePointVersion,
            string formsProviderName)
        {
           string className  = "CBAAuthenticator.CreateUserLoginString";
            Logger.MethodStart(className);
            try
            {
                string formattedName = userName;
                switch (authenticationType)
                {
                    case CreateSiteAuthenticationType.Windows:
                        if (sharePointVersion.Major > 12)
                        {
                            // Unknown, which is returned when the claims check fails, is not True,
                            // so the plain user name is kept.
                            if (CBAAuthenticator.WebAppSupportsFormsOrClaimsAuthentication(sharePointVersion, webApp) == CBAState.True)
                            {
                                formattedName = string.Format("{0}:0#.w|{1}",Membership.Provider.Name, userName);
                            }
                        }
                        break;
                    case CreateSiteAuthenticationType.FormsBased: 
                        if (sharePointVersion.Major > 12)
                        {
                            formattedName = string.Format("{0}:0#.f|{1}|{2}",  Membership.Provider.Name, formsProviderName, userName);
                        }
                        else
                        {
                            formattedName = String.Format("{0}:{1}", formsProviderName,userName);
                        }
                        break;
                }

                Logger.Write(String.Format("{0} - Formatted name is: {1}", className, formattedName), TraceLevel.Verbose);
                return formattedName;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Returns the user name for forms users, and for Windows users on claims-enabled web apps
        /// above version 12. In every other case, including Windows on version 12, the result is
        /// null.
        /// </summary>
        internal static string CreateOwnerNameString(string userName,
                                    SPWebApplication webApp,
                                    CreateSiteAuthenticationType authenticationType,
                                    Version sharePointVersion)
        {
            string className = "CBAAuthenticator.CreateOwnerNameString";

            Logger.MethodStart(className);
            try
            {
                string formattedName = null;
                 switch (authenticationType)
                {
                    case CreateSiteAuthenticationType.Windows:
                        if (sharePointVersion.Major > 12)
                        {
                            if (CBAAuthenticator.WebAppSupportsFormsOrClaimsAuthentication(sharePointVersion, webApp) == CBAState.True)
                            {
                                formattedName = userName;
                            }
                        }
                        break;
                    case CreateSiteAuthenticationType.FormsBased:
                        formattedName = userName;
                        break;
                }
                 
                 Logger.Write(String.Format("{0} - Owner name is: {1}", className, formattedName), TraceLevel.Verbose);
                 return formattedName;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Returns Unknown instead of throwing. Any exception, including the null dereference when
        /// GetProperty finds no UseClaimsAuthentication property, is logged and swallowed.
        /// </summary>
        internal static CBAState WebAppSupportsFormsOrClaimsAuthentication(Version sharePointVersion, SPWebApplication spWebApp)
        {
            string className = "WebAppSupportsFormsOrClaimsAuthentication";
            Logger.MethodStart(className);
            CBAState retState = CBAState.Unknown;
            
            try
            {
                if (sharePointVersion.Major > 12)
                {
                    // In 14 and later, to determine the availability of forms or windows authentication,
                    // check the value of the SPWebApplication.UseClaimsAuthentication property. When True it 
                    // indicates that forms or windows authentication are available.
                    if ((bool)spWebApp.GetType().GetProperty("UseClaimsAuthentication").GetValue((object)spWebApp, null))
                    {
                        retState = CBAState.True;
                    }
                    else
                    {
                        retState = CBAState.False;
                    }
                }   
                else
                {
                // In SharePoint 12, If we found forms provider, we are in forms mode else windows
                if (GetFBAIisSettings(spWebApp).Count > 0)
                {
                    retState = CBAState.True;
                }
                else
                {
                    retState = CBAState.False;
                }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - An exception was caught. {1}", className,ex.Message), TraceLevel.Error);
            }
            finally
            {
                    Logger.MethodEnd(className);
            }
            return retState;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Collects the IIS settings of every zone whose authentication mode is Forms, keyed by
        /// zone, by trying each value of SPUrlZone. An empty dictionary means the web app has no
        /// forms zones.
        /// </summary>
        static Dictionary<SPUrlZone, SPIisSettings> GetFBAIisSettings(SPWebApplication webApp)
        {
            string className = "CBAAuthenticator.GetFBAIisSettings";

            Logger.MethodStart(className);
            try
            {
                Dictionary<SPUrlZone, SPIisSettings> listOfFormsUrlZonesIisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
                SPIisSettings zoneIis = null;

                foreach (SPUrlZone urlZone in Enum.GetValues(typeof(SPUrlZone)))
                {
                    // A zone whose settings fail to read throws here and is silently left out, so
                    // one unreadable zone does not stop the scan of the others.
                    try
                    {
                        zoneIis = webApp.IisSettings[urlZone];
                        if (zoneIis.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms)
                        {
                            listOfFormsUrlZonesIisSettings.Add(urlZone, zoneIis);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return listOfFormsUrlZonesIisSettings;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Returns the membership provider name tied to a zone's forms settings, or null when the
        /// settings are null or, above version 12, when the zone has no forms claims provider.
        /// Reflection failures, such as a property that cannot be found, are logged and rethrown.
        /// </summary>
        static string GetFormsClaimsMembershipProviderName(Version sharePointVersion, SPIisSettings formsIisSettings)
        {
            string className = "CBAAuthenticator.GetFormsClaimsMembershipProviderName";

            Logger.MethodStart(className);
            if (null == formsIisSettings)
            {
                return null;
            }
            try
            {
                string providerName = null;
                if (sharePointVersion.Major > 12)
                {
                    object formsClaimsAuthenticationProvider = formsIisSettings.GetType().GetProperty("FormsClaimsAuthenticationProvider").GetValue(formsIisSettings, null);

                    if (formsClaimsAuthenticationProvider != null)
                    {
                        providerName = (String)formsClaimsAuthenticationProvider.GetType().GetProperty("MembershipProvider").GetValue(formsClaimsAuthenticationProvider, null);
                    }
                }
                else
                {
                    //in SharePoint 12
                    providerName = formsIisSettings.MembershipProvider;
                }
                return providerName;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }
        }

        /// <summary>
        /// Above version 12, returns the claim provider name of the zone's Windows claims provider.
        /// It gives null only for null settings, and an empty string when the version is 12 or no
        /// Windows provider is set, so callers must test for both.
        /// </summary>
        static string GetWindowsClaimsAuthenticationProviderName(Version sharePointVersion, SPIisSettings formsIisSettings)
        {
            string className = "CBAAuthenticator.GetWindowsClaimsAuthenticationProviderName";

            Logger.MethodStart(className);
            if (null == formsIisSettings)
            {
                return null;
            }
            try
            {
                string providerName = string.Empty;
                if (sharePointVersion.Major > 12)
                {
                    object windowssClaimsAuthenticationProvider = formsIisSettings.GetType().GetProperty("WindowsClaimsAuthenticationProvider").GetValue(formsIisSettings, null);

                    if (windowssClaimsAuthenticationProvider != null)
                    {
                        providerName = (String)windowssClaimsAuthenticationProvider.GetType().GetProperty("ClaimProviderName").GetValue(windowssClaimsAuthenticationProvider, null);
                    }
                }

                return providerName;
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0} - Failure {1}", className, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(className);
            }

        }
        #endregion
    }
}
