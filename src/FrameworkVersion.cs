/*
 * Reads the installed .NET Framework versions from the local registry under the NDP key and
 * returns one version as text. It walks each subkey whose name starts with "v" and, when that key
 * has no Version value of its own, that key's child keys. Later qualifying keys overwrite earlier
 * ones, so the result is the last match in enumeration order. The result is "1" when nothing
 * qualifies and "-1" when reading fails.
 */
namespace RenneNix {
    using System;
    using Microsoft.Win32;
    /// <summary>
    /// Версия Framework
    /// </summary>
    public class FrameworkVersion {
        /// <summary>
        /// Get version frameWork current local machine
        /// </summary>
        /// <returns>Framework Version</returns>
        public string GetVersion() {
            string strReturn = "1";
            try {
                RegistryKey localMachineKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, System.Environment.MachineName);
                using (RegistryKey key = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\")) {
                    // If the NDP key is missing, key is null and this call throws, which the catch
                    // turns into -1.
                    foreach (string subKeyName in key.GetSubKeyNames()) {
                        if (subKeyName.StartsWith("v")) {
                            RegistryKey subKey = key.OpenSubKey(subKeyName);
                            string Version = ((string)subKey.GetValue("Version", ""));
                            string SP = subKey.GetValue("SP", "").ToString();
                            string Install = (subKey.GetValue("Install", "")).ToString();
                            // At this level, a key with no Install value is accepted as it is. A
                            // key with Install 1 is accepted only if it also has an SP value, so
                            // Install 1 without SP leaves strReturn unchanged.
                            if (Install == "") {
                                strReturn = Version;
                            } else if (SP != "" && Install == "1") {
                                strReturn = Version;
                            }

                            if (Version == "") {
                                foreach (string subSubKeyName in subKey.GetSubKeyNames()) {
                                    RegistryKey subSubKey = subKey.OpenSubKey(subSubKeyName);
                                    Version = ((string)subSubKey.GetValue("Version", ""));
                                    if (Version != "") {
                                        // SP is refreshed only from a child that has a Version, so
                                        // a child without one reuses the SP left by the previous
                                        // key. Unlike the top level, Install 1 alone is enough at
                                        // this level.
                                        SP = subSubKey.GetValue("SP", "").ToString();
                                    }
                                    Install = (subSubKey.GetValue("Install", "")).ToString();
                                    if (Install == "") {
                                        strReturn = Version;
                                    } else if (SP != "" && Install == "1") {
                                        strReturn = Version;
                                    } else if (Install == "1") {
                                        strReturn = Version;
                                    }
                                } //foreach (string subSubKeyName in subKey.GetSubKeyNames())
                            } //if (Version == "")
                        } //if (subKeyName.StartsWith("v"))
                    }//foreach (string subKeyName in key.GetSubKeyNames())
                }//using (RegistryKey key = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            } catch {
                // Any failure, including a Version value that is not a string and breaks the cast,
                // yields -1.
                strReturn = "-1";
            }
            return strReturn;
        }
    }//class FrameworkVersion
}
