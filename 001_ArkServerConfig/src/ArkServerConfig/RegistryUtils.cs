/*
 * Reads, writes and deletes named values under one fixed subkey of HKEY_LOCAL_MACHINE, which all
 * three methods take from the two static fields. Read and Write upper-case the value name before
 * using it, so callers can pass names in any case. Read only opens the subkey and gives null when
 * it is missing, while Write and DeleteKey create the subkey if it does not exist yet.
 */
using Microsoft.Win32;

namespace ArkServerConfig
{
    class RegistryUtils
    {
        static RegistryKey baseRegistryKey = Registry.LocalMachine;
        static string subKey = "SOFTWARE\\Ralletix.com\\AccessServer";

        public static string Read(string KeyName)
        {
            // Opening the registry key
            RegistryKey rk = baseRegistryKey;

            // Open a subKey as read-only
            RegistryKey sk1 = rk.OpenSubKey(subKey);

            // If the RegistrySubKey doesn't exist -> (null)
            if (sk1 == null)
            {
                // A missing value also yields null, but a value stored with a non-string type
                // makes the string cast throw.
                return null;
            }
            else
            {
                // If the RegistryKey exists I get its value
                // or null is returned.
                using (sk1)
                    return (string)sk1.GetValue(KeyName.ToUpper());
            }
        }

        public static bool Write(string KeyName, object Value)
        {
            RegistryKey rk = baseRegistryKey;
            RegistryKey sk1 = rk.CreateSubKey(subKey);

            // Save the value
            using (sk1)
                sk1.SetValue(KeyName.ToUpper(), Value);

            // Always returns true: any failure in CreateSubKey or SetValue comes out as an
            // exception, not as false.
            return true;
        }
        public bool DeleteKey(string KeyName)
        {
            try
            {
                RegistryKey rk = baseRegistryKey;
                RegistryKey sk1 = rk.CreateSubKey(subKey);

                if (sk1 == null)
                {
                    return true;
                }
                    
                else
                {
                    using (sk1)
                        sk1.DeleteValue(KeyName);
                }
                    
                return true;
            }
            catch (System.Exception)
            {
                // Any exception, including the ArgumentException DeleteValue throws for a value
                // that doesn't exist, becomes false.
                return false;
            }
        }
    }
}
