/*
 * Holds the program settings and turns them into and out of XML, plus the symmetric encryption
 * used for the stored password. RegistryManager stores the Serialize output in the registry and
 * feeds it back through Deserialize. Decrypt reverses Encrypt only with the same fixed key and IV.
 */
namespace KalenderConnectorLibrary
{
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public class Konfiguration
    {
        /// <summary>
        /// XmlSerializer writes the public read/write properties, so Password appears as base64
        /// text and each Display is written with its public properties.
        /// </summary>
        public static string Serialize(Konfiguration konfiguration)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Konfiguration));
            var sw = new StringWriter();
            serializer.Serialize(sw, konfiguration);
            return sw.ToString();
        }

        /// <summary>
        /// XmlSerializer builds the object through the parameterless constructor, so elements
        /// missing from the XML keep the defaults set by the initializers below. Malformed XML
        /// throws InvalidOperationException.
        /// </summary>
        public static Konfiguration Deserialize(string xml)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Konfiguration));
            using (var sw = new StringReader(xml))
            {
                return (Konfiguration)serializer.Deserialize(sw);
            }
        }

        /// <summary>
        /// Rijndael accepts only certain key lengths, and its IV must match the 16-byte block size,
        /// so changing these strings can make the Key or IV setter throw. A null or empty plainText
        /// throws ArgumentNullException.
        /// </summary>
        public static byte[] Encrypt(string plainText)
        {
            byte[] Key = Encoding.ASCII.GetBytes("ENCRYPTION-KEY-PLACEHOLDER-32CH!");
            byte[] IV = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");
            if (plainText == null || plainText.Length <= 0)
                throw new System.ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new System.ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new System.ArgumentNullException("IV");
            byte[] encrypted;

            // Create an Rijndael object
            // with the specified key and IV.
            using (var rijAlg = Rijndael.Create())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))

                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(plainText);
                    }
                    // Read only after the writer and CryptoStream are disposed, because the final
                    // padded block is written when the CryptoStream closes.
                    encrypted = msEncrypt.ToArray();
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Needs the key and IV that Encrypt used; other bytes or a wrong key usually throw
        /// CryptographicException on padding. An empty array, such as the default Password, throws
        /// ArgumentNullException.
        /// </summary>
        public static string Decrypt(byte[] cipherText)
        {
            byte[] Key = Encoding.ASCII.GetBytes("ENCRYPTION-KEY-PLACEHOLDER-32CH!");
            byte[] IV = Encoding.ASCII.GetBytes("IV-PLACEHOLDER16");
            if (cipherText == null || cipherText.Length == 0)
                throw new System.ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new System.ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new System.ArgumentNullException("IV");



            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Rijndael object
            // with the specified key and IV.
            using (var rijAlg = Rijndael.Create())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }

            }

            return plaintext;
        }

        public int CheckIntervall { get; set; } = 15;
        public List<Display> Displays
        {
            get; set;
        } = new List<Display>();

        public string DefaultTemplateFile
        {
            get; set;
        } = "lcsconference_landscape.xsl";

        public string Addresse
        {
            get; set;
        } = "127.0.0.1";

        public int Port
        {
            get; set;
        } = 8001;

        public string Username
        {
            get; set;
        } = "";

        /// <summary>
        /// Holds Encrypt output, not the plain password; Termin decrypts it just before each logon.
        /// </summary>
        public byte[] Password
        {
            get; set;
        } = new byte[0];

        public string TobitServer
        {
            get; set;
        } = "";

        public string LanguageCurrentlyNoDate
        {
            get; set;
        } = "Aktuell kein Termin!";

        public string LanguageTodayNoDate
        {
            get; set;
        } = "Heute kein Termin mehr!";
        public Konfiguration()
        {
        }
    }
}
