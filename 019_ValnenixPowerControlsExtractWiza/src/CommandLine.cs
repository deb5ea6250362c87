/*
 * Edits the Windows registry from the command line. Main reads a command word from the first
 * argument and checks how many arguments that command needs. It maps the hive word to a
 * RegistryHive and calls one of four helpers, each of which opens the key itself and closes every
 * handle it opened. SetValue instead takes a full key path beginning with a root key name, because
 * Registry.GetValue and Registry.SetValue parse that root from the path. The process returns 0 or
 * 1 on success; any exception becomes its HRESULT.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Valnenix.PowerControls.ExtractWizard.RegistryLibrary
{
	/// <summary>
	/// Contains the entry point for the registry command-line program.
	/// </summary>
	class CommandLine
	{
	    /// <summary>
	    /// The command words and hive words are compared case-insensitively with the invariant
	    /// culture, so "setvalue", "SETVALUE" and "SetValue" all select the same branch.
	    /// </summary>
	    static string METHOD_SETVALUE	    = "SetValue";
	    static string METHOD_REMOVEVALUE	= "RemoveValue";
	    static string METHOD_CREATESUBKEY	= "CreateSubKey";
	    static string METHOD_REMOVESUBKEY	= "RemoveSubKey";
	    static string CURRENT_USER          = "CurrentUser";
	    static string LOCAL_MACHINE         = "LocalMachine";
	    static string CURRENT_CONFIG        = "CurrentConfig";
	    static string PRESERVE              = "Preserve";

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		/// <param name="args"></param>
		/// <returns>anything else than 0 on failure</returns>
		[STAThread]
		static int Main(string[] args)
		{
		    // rc stays 0 for RemoveValue and RemoveSubKey; only SetValue and CreateSubKey replace
		    // it, with 0 or 1.
		    int rc = 0;

			// An empty args array makes args[0] throw IndexOutOfRangeException, which the catch
			// below turns into a nonzero HRESULT like every other failure.
			try
			{
                // Get the method name.
                if (String.IsNullOrEmpty(args[0]))
                    throw new ArgumentException("Invalid parameter.");


                // Example: SetValue "HKEY_CURRENT_USER\Software\X" Count 5 dword gives five
                // arguments; adding Preserve makes six. A different count is rejected before any
                // registry access.
                if (args[0].Equals(METHOD_SETVALUE, StringComparison.InvariantCultureIgnoreCase))
                {
                    // We need keyName, valueName, value, valueKind parameters.
                    if (args.Length != 5 && args.Length != 6)
                        throw new ArgumentException("Invalid parameter.");

                    string keyName       = args[1];
                    string valueName     = args[2];
                    string value         = args[3];
                    string valueKind     = args[4];
                    // Writing over an existing value is the default. Only a sixth argument equal
                    // to "Preserve" (any case) turns it off; any other sixth word is ignored and
                    // leaves overwrite true.
                    bool overwrite       = true;
                    if (args.Length == 6 &&
                        args[5].Equals(PRESERVE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        overwrite = false;
                    }

                    // keyName, value and valueKind cannot be null.
                    if (String.IsNullOrEmpty(keyName) ||
                        value == null ||
                        String.IsNullOrEmpty(valueKind))
                        throw new ArgumentException("Invalid parameter.");

                    rc = SetValue(keyName, valueName, value, valueKind, overwrite);
                }
                else if (args[0].Equals(METHOD_REMOVEVALUE, StringComparison.InvariantCultureIgnoreCase))
                {
                    // We need hive, keyName, valueName parameters.
                    if (args.Length != 4)
                        throw new ArgumentException("Invalid parameter.");

                    string hive      = args[1];
                    string keyName   = args[2];
                    string valueName = args[3];

                    // hive, keyName and valueName cannot be null.
                    if (String.IsNullOrEmpty(hive) ||
                        String.IsNullOrEmpty(keyName) ||
                        String.IsNullOrEmpty(valueName))
                        throw new ArgumentException("Invalid parameter.");

                    // Only these three hive words are accepted, so a word such as "ClassesRoot"
                    // raises ArgumentException and is reported through its HRESULT.
                    if (hive.Equals(LOCAL_MACHINE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // DeleteValue returns nothing, so a removal that does not throw leaves rc
                        // at 0.
                        DeleteValue(RegistryHive.LocalMachine, keyName, valueName);
                    }
                    else if (hive.Equals(CURRENT_CONFIG, StringComparison.InvariantCultureIgnoreCase))
                    {
                        DeleteValue(RegistryHive.CurrentConfig, keyName, valueName);
                    }
                    else if (hive.Equals(CURRENT_USER, StringComparison.InvariantCultureIgnoreCase))
                    {
                        DeleteValue(RegistryHive.CurrentUser, keyName, valueName);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter.");
                    }

                }                
                else if (args[0].Equals(METHOD_CREATESUBKEY, StringComparison.InvariantCultureIgnoreCase))
                {
                    // We need hive, keyName, subKeyName parameters.
                    if (args.Length != 4)
                        throw new ArgumentException("Invalid parameter.");

                    string hive    = args[1];
                    string keyName    = args[2];
                    string subKeyName = args[3];

                    // hive, keyName and subKeyName cannot be null.
                    if (String.IsNullOrEmpty(hive) ||
                        String.IsNullOrEmpty(keyName) ||
                        String.IsNullOrEmpty(subKeyName))
                        throw new ArgumentException("Invalid parameter.");

                    if (hive.Equals(LOCAL_MACHINE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // rc becomes 1 when the subkey had to be created and 0 when it already
                        // existed.
                        rc = CreateSubKey(RegistryHive.LocalMachine, keyName, subKeyName);
                    }
                    else if (hive.Equals(CURRENT_CONFIG, StringComparison.InvariantCultureIgnoreCase))
                    {
                        rc = CreateSubKey(RegistryHive.CurrentConfig, keyName, subKeyName);
                    }
                    else if (hive.Equals(CURRENT_USER, StringComparison.InvariantCultureIgnoreCase))
                    {
                        rc = CreateSubKey(RegistryHive.CurrentUser, keyName, subKeyName);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter.");
                    }
                }
                else if (args[0].Equals(METHOD_REMOVESUBKEY, StringComparison.InvariantCultureIgnoreCase))
                {
                    // We need hive, keyName, subKeyName parameters.
                    if (args.Length != 4)
                        throw new ArgumentException("Invalid parameter.");

                    string hive      = args[1];
                    string keyName   = args[2];
                    string subKeyName = args[3];

                    // hive, keyName and subKeyName cannot be null.
                    if (String.IsNullOrEmpty(hive) ||
                        String.IsNullOrEmpty(keyName) ||
                        String.IsNullOrEmpty(subKeyName))
                        throw new ArgumentException("Invalid parameter.");

                    if (hive.Equals(LOCAL_MACHINE, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // As with RemoveValue, success is only signalled by the absence of an
                        // exception, leaving rc at 0.
                        RemoveSubKey(RegistryHive.LocalMachine, keyName, subKeyName);
                    }
                    else if (hive.Equals(CURRENT_CONFIG, StringComparison.InvariantCultureIgnoreCase))
                    {
                        RemoveSubKey(RegistryHive.CurrentConfig, keyName, subKeyName);
                    }
                    else if (hive.Equals(CURRENT_USER, StringComparison.InvariantCultureIgnoreCase))
                    {
                        RemoveSubKey(RegistryHive.CurrentUser, keyName, subKeyName);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter.");
                    }
                }
                else
                {
				    throw new ArgumentException("Invalid parameter.");
				}
			}
			// Ensure we return something on exceptions.
			catch (Exception e)
			{
			    // GetHRForException maps the exception to an HRESULT. Failure HRESULTs are
			    // negative as an int, so callers can tell them apart from the 0 and 1 success
			    // results.
			    rc = Marshal.GetHRForException(e);
			}

			// Return error code.
			return rc;
		}
        
        /// <summary>
        /// Returns 1 when the value did not exist before and was written, and 0 when it already
        /// existed, whether it was overwritten or preserved. The null checks repeat Main's so the
        /// method can be called directly.
        /// </summary>
        internal static int SetValue(string keyName, string valueName, string value, string valueKind, bool overwrite)
        {
            int rc = 0;

            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentNullException("keyName");

            if (null == value)
                throw new ArgumentNullException("value");

            if (string.IsNullOrEmpty(valueKind))
                throw new ArgumentNullException("valueKind");

            try
            {
                // With a null default, GetValue returns null both when the value name is absent
                // and when the key itself does not exist. Both cases give rc = 1, and SetValue
                // below creates the key as needed. A path without a recognised root name makes
                // GetValue throw ArgumentException.
                if (Registry.GetValue(keyName, valueName, null) == null)
                    rc = 1;
                else if (!overwrite)
                    return rc;

                // Lower-casing lets "DWord", "DWORD" and "dword" all reach the same case.
                string valueKindT = valueKind.ToLowerInvariant();

                switch (valueKindT)
                {
                    case "string":
                        Registry.SetValue(keyName, valueName, value, RegistryValueKind.String);
                        break;
                    case "dword":
                        // int.Parse reads a signed 32-bit number in the current culture. "-1" is
                        // accepted, "abc" throws FormatException, and "4294967295" throws
                        // OverflowException.
                        int dwordValue = int.Parse(value);
                        Registry.SetValue(keyName, valueName, dwordValue, RegistryValueKind.DWord);
                        break;
                    case "qword":
                        // The 64-bit kind uses long.Parse, so the same signed range and parse
                        // rules apply at 64 bits.
                        long longValue = long.Parse(value);
                        Registry.SetValue(keyName, valueName, longValue, RegistryValueKind.QWord);
                        break;
                    // These kinds are recognised but rejected with NotSupportedException, while
                    // unknown words fall to ArgumentException. Both reach Main's catch, and
                    // nothing is written because the switch runs before any SetValue call.
                    case "expandstring":
                    case "multistring":
                    case "binary":
                    case "unknown":
                        throw new System.NotSupportedException();
                    default:
                        throw new System.ArgumentException("Invalid parameter.");
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            return rc;
        }

        /// <summary>
        /// Opens the key writable under the chosen hive. If the key does not exist, OpenSubKey
        /// returns null and the call finishes silently. If the key exists but the value does not,
        /// RegistryKey.DeleteValue(string) throws ArgumentException.
        /// </summary>
        internal static void DeleteValue(RegistryHive hive, string keyName, string valueName)
        {
            RegistryKey key = null;

            try
            {
                if (hive == RegistryHive.LocalMachine)
                {
                    key = Registry.LocalMachine.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentConfig)
                {
                    key = Registry.CurrentConfig.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentUser)
                {
                    key = Registry.CurrentUser.OpenSubKey(keyName, true);
                }
                else
                {
                	// bad argument
                	throw new ArgumentException("Invalid parameter.");
                }
                
                if (key != null)
                {
                    key.DeleteValue(valueName);
                }   

            }

            finally
            {
                // The finally block releases the key handle even when DeleteValue throws.
                if (key != null)
                    key.Close();
            }


        }

        /// <summary>
        /// DeleteSubKeyTree removes the subkey together with all of its descendants. A missing
        /// parent key is skipped silently, while a missing subkey under an existing key throws
        /// ArgumentException.
        /// </summary>
        internal static void RemoveSubKey(RegistryHive hive, string keyName, string subKeyName)
        {
            RegistryKey key = null;

            try
            {
                if (hive == RegistryHive.LocalMachine)
                {
                    key = Registry.LocalMachine.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentConfig)
                {
                    key = Registry.CurrentConfig.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentUser)
                {
                    key = Registry.CurrentUser.OpenSubKey(keyName, true);
                }
                else
                {
                	// bad argument
                	throw new ArgumentException("Invalid parameter.");
                }
                
                if (key != null)
                    key.DeleteSubKeyTree(subKeyName);

            }

            finally
            {
                // The handle is closed here whether the deletion succeeded or threw.
                if (key != null)
                    key.Close();
            }


        }

        /// <summary>
        /// Unlike the two removal helpers, this one treats a missing parent key as an error rather
        /// than doing nothing, so the parent must already exist.
        /// </summary>
        internal static int CreateSubKey(RegistryHive hive, string keyName, string subKeyName)
        {
            RegistryKey key = null;

            RegistryKey subKey = null;
            
            int rc = 0;

            try
            {
                if (hive == RegistryHive.LocalMachine)
                {
                    key = Registry.LocalMachine.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentConfig)
                {
                    key = Registry.CurrentConfig.OpenSubKey(keyName, true);
                }
                else if (hive == RegistryHive.CurrentUser)
                {
                    key = Registry.CurrentUser.OpenSubKey(keyName, true);
                }
                else
                {
                	// bad argument
                	throw new ArgumentException("Invalid parameter.");
                }
                
                if (key != null)
                {
                    // The subkey is opened first only to learn whether it exists, so the return
                    // value can report creation. CreateSubKey alone would open an existing subkey
                    // just the same.
                    subKey = key.OpenSubKey(subKeyName, true); 
                    if (subKey == null)
                    {
                        rc = 1;
                        // A subKeyName containing backslashes, such as "A\B", makes CreateSubKey
                        // create every missing level of that path below the parent key.
                        subKey = key.CreateSubKey(subKeyName);
                    }
                } 
                else
                {
                    // A null parent key means OpenSubKey found nothing at keyName under the chosen
                    // hive.
                    throw new ArgumentException("Invalid parameter.");
                }
             }

            finally
            {
                // Both handles are closed in finally, so the subkey is released whether it was
                // opened or newly created, and also when an exception is thrown.
                if (key != null)
                    key.Close();

                if (subKey != null)
                	subKey.Close();

            }

            return rc;

        }
	}
}
