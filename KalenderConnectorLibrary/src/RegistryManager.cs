/*
 * Keeps the whole Konfiguration as one XML string in the value Settings under
 * HKEY_LOCAL_MACHINE\SOFTWARE\KalenderConnector. Reading and saving go through the Konfiguration
 * serializer; a missing value is replaced with default settings, which are written back. Access to
 * this key needs the matching registry rights, or the calls throw.
 */
namespace KalenderConnectorLibrary
{
    using System.Security.Cryptography;
    using Microsoft.Win32;

    public class RegistryManager
    {
        public static readonly string DefaultRegPath = @"SOFTWARE\KalenderConnector";

        /// <summary>
        /// Creating an instance makes sure the key and a default Settings value exist; existing
        /// settings are left untouched.
        /// </summary>
        public RegistryManager()
        {
            if(!RegistryManager.KeyExists(DefaultRegPath))
            {
                Registry.LocalMachine.CreateSubKey(DefaultRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree).Dispose();

            }

            if (!RegistryManager.ValueExists(DefaultRegPath, "Settings"))
            {
                Konfiguration konfiguration = new Konfiguration();
                RegistryManager.WriteValue(DefaultRegPath, "Settings", Konfiguration.Serialize(konfiguration));

            }
        }

        /// <summary>
        /// Returns a fresh object on each call, so changes to it reach the registry only through
        /// SaveKonfiguration. A stored value that is not valid XML makes Deserialize throw.
        /// </summary>
        public static Konfiguration GetKonfiguration()
        {
            if (!RegistryManager.ValueExists(DefaultRegPath, "Settings"))
            {
                Konfiguration konfiguration = new Konfiguration();
                RegistryManager.WriteValue(DefaultRegPath, "Settings", Konfiguration.Serialize(konfiguration));
                return konfiguration;
            }
            else
            {
                string xml = RegistryManager.GetValue(DefaultRegPath, "Settings").ToString();
                return Konfiguration.Deserialize(xml);
            }
        }

        public static void SaveKonfiguration(Konfiguration konfiguration)
        {

            WriteValue(DefaultRegPath, "Settings", Konfiguration.Serialize(konfiguration));
        }
        /// <summary>
        /// Checks for a named value under the key; the opened key handle is disposed again.
        /// </summary>
        private static bool ValueExists(string key, string name)
        {
            using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(key))
                return (regSubKey != null && regSubKey.GetValue(name) != null);
        }

        private static bool KeyExists(string key)
        {
            using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(key))
                return (regSubKey != null );
        }
        private static void WriteValue(string key, string name, object value)
        {
            // Closing the key writes the value out at once, so a service started right after
            // saving reads the new settings.
            using (RegistryKey regSubKey = Registry.LocalMachine.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                regSubKey.SetValue(name, value);
            }
        }
        /// <summary>
        /// Opens with CreateSubKey, so reading also creates the key if absent and requires write
        /// access to it.
        /// </summary>
        private static object GetValue(string key, string name)
        {
            using (RegistryKey regSubKey = Registry.LocalMachine.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree))
                return regSubKey.GetValue(name);
        }
    }
}
