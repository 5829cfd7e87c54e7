// Stand-in für das Lizenzobjekt der Lizenzbibliothek des Herstellers (Namespace License).
// Eine Lizenz entsteht hier nie aus Registry, Datei, Einstellung oder Datum.
namespace License
{
    using System.Collections.Generic;

    public enum LicenseType
    {
        Demo,
        Free,
        Vollversion,
    }

    public static class LicenseTypeExtensions
    {
        public static bool IsFree(this LicenseType licenseType)
        {
            return licenseType == LicenseType.Free;
        }
    }

    public class Lizenz
    {
        public LicenseType LicenseType { get; }

        /// <summary>
        /// Lizenzierte Anzahl je Feature, nach dem Zahlenwert des Features.
        /// </summary>
        public Dictionary<int, int> Features { get; }

        public Lizenz(LicenseType licenseType, Dictionary<int, int> features)
        {
            LicenseType = licenseType;
            Features = features;
        }
    }

    /// <summary>
    /// Die Antwort des Lizenzservers, der in diesem Stand-in jede Anfrage ablehnt.
    /// </summary>
    public class LizenzServerException : System.Exception
    {
        public LizenzServerException(string anfrage)
            : base($"Der Lizenzserver hat die Anfrage \"{anfrage}\" abgelehnt.")
        {
        }
    }

    internal static class LizenzServer
    {
        /// <summary>
        /// Sendet eine Anfrage an den Lizenzserver. Der Stand-in lehnt immer ab.
        /// </summary>
        internal static void Senden(string anfrage, IDictionary<string, string> daten)
        {
            throw new LizenzServerException(anfrage);
        }
    }
}
