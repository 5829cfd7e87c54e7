// Stand-in für License.Library.Manager aus der Lizenzbibliothek des Herstellers.
// Er lädt keine Lizenz; nur der eigene Aufruf eines Tests kann ihm eine geben.
namespace License.Library
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class Manager
    {
        public static RegistryKey RegistryBase { get; set; }

        public string Name { get; }

        /// <summary>
        /// Null, solange keine Lizenz geladen ist.
        /// </summary>
        public Lizenz Lizenz { get; internal set; }

        public Manager(string name, string[] pfade)
        {
            Name = name;
        }

        public bool IsValid()
        {
            return Lizenz != null;
        }

        public int GetFeatureCount(Enum feature)
        {
            if (Lizenz == null)
                return 0;
            return Lizenz.Features.TryGetValue(Convert.ToInt32(feature), out int anzahl) ? anzahl : 0;
        }

        public bool IstDemo()
        {
            return Lizenz != null && Lizenz.LicenseType == LicenseType.Demo;
        }

        /// <summary>
        /// Gleicht die Lizenz online ab; die Ablehnung des Lizenzservers wird geworfen.
        /// </summary>
        public Task ValidateAsync()
        {
            return Task.Run(() => LizenzServer.Senden("Validieren", new Dictionary<string, string> { { "Software", Name } }));
        }
    }
}
