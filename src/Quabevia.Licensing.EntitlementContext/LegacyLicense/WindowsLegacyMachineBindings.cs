using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Quabevia.Licensing.EntitlementContext.LegacyLicense
{
    using SystemInfo = Quabevia.Licensing.Platform.SystemInfo;

    /// <summary>
    /// Binding 4 is the Base64 form of the BIOS identifier, so it contains only Base64 characters.
    /// </summary>
    public class WindowsLegacyMachineBindings : ILegacyMachineBindings
    {
        public string MachineBinding1 => SystemInfo.WindowsSystemInformation.CurrentOsVersionString;

        public string MachineBinding2
        {
            get
            {
                var serialNumber = SystemInfo.WindowsSystemInformation.BootDriveSerialNumber;
                // An empty serial number is reported as null.
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    return serialNumber;
                }

                return null;
            }
        }

        /// <summary>
        /// Turns a hex string into the string of printable ascii values that they represent
        /// </summary>
        internal static string GetPrintableStringFromHex(string uncoded)
        {
            // Hex digits come in pairs, so an odd length cannot be decoded.
            if (uncoded.Length % 2 == 1)
            {
                return null;
            }

            // Whitespace is read as '0' so padded hex keeps its length; for example, "4 41"
            // becomes "4041".
            uncoded = new string(uncoded.Select(ch => char.IsWhiteSpace(ch) ? '0' : ch).ToArray());
            if (!uncoded.All(ch => char.IsDigit(ch) || ((char.ToLowerInvariant(ch) >= 'a' && char.ToLowerInvariant(ch) <= 'f'))))
            {
                return null;
            }

            char[] printable = new char[uncoded.Length / 2];
            for (var i = 0; i < printable.Length; i++)
            {
                // Each pair becomes one character; for example, "4142" gives "AB".
                printable[i] = (char)int.Parse(uncoded.Substring(i * 2, 2), NumberStyles.HexNumber);

                // Any control code will be displayed as a black square in the certificate, which is going to cause the server license generation to fail due to an undefined machine ID.
                // Hence, a <Certificate> containing such a <Machine> will not be read by the client libraries
                if (char.IsControl(printable[i]))
                {
                    return null;
                }
            }

            return new string(printable);
        }

        /// <summary>
        /// Decodes hex when possible and otherwise keeps the raw text. It then swaps each pair of
        /// characters, trims and XML-escapes the result. Example: "4241" decodes to "BA" and is
        /// swapped to "AB".
        /// </summary>
        public static string FlipAndCodeBytes(string uncoded)
        {
            // If it has control characters it is definitely not the kind of data we are looking for
            if (uncoded.Any(char.IsControl))
            {
                return null;
            }

            string decoded = GetPrintableStringFromHex(uncoded);
            if (string.IsNullOrEmpty(decoded))
            {
                decoded = uncoded;
            }

            // Make sure we don't have half a byte
            if (decoded.Length % 2 == 1)
            {
                // Dropping the last character keeps the pair swap from indexing past the end.
                decoded = decoded.Substring(0, decoded.Length - 1);
            }

            char[] dChars = decoded.ToCharArray();

            // Flip every two values
            for (int i = 0, n = decoded.Length; i < n; i += 2)
            {
                var ch = dChars[i];
                dChars[i] = dChars[i + 1];
                dChars[i + 1] = ch;
            }

            var result = new string(dChars);

            // Problem with & and < and > and ' and " in xml, they need to be turned into "& lt;" etc
            return FormatXmlEscape(result.Trim());
        }

        internal static string FormatXmlEscape(string uncoded)
        {
            // "&" must be replaced first, or the ampersands added by the later replacements would
            // be escaped again.
            return uncoded.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;");
        }

        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// A null BIOS identifier makes Encoding.GetBytes throw. The provider constructor wraps
        /// that in ContextProviderException.
        /// </summary>
        public string MachineBinding4 => Base64Encode(SystemInfo.WindowsSystemInformation.BIOSIdentifier);
        public string MachineBinding5 => SystemInfo.WindowsSystemInformation.MacAddress;
    }
}
