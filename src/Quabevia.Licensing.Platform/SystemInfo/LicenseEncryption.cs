using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Quabevia.Licensing.Platform.SystemInfo
{
    /// <summary>
    /// Licence timestamps bound to a machine, and the authorization answer over the licence files.
    /// </summary>
    public static class LicenseEncryption
    {
        const int k_NonceSize = 12;
        const int k_TagSize = 16;
        static readonly byte[] k_TimestampKeyInfo = Encoding.UTF8.GetBytes("Quabevia.Licensing.TimeStamp");

        static byte[] DeriveTimestampKey(string machineId) =>
            HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(machineId ?? string.Empty), 32, info: k_TimestampKeyInfo);

        /// <summary>
        /// Encrypts the timestamp (Unix seconds) with AES-GCM under a key derived from the machine
        /// id: Base64 of nonce, cipher text and tag.
        /// </summary>
        public static string Encrypt(int timestamp, string machineId)
        {
            var nonce = RandomNumberGenerator.GetBytes(k_NonceSize);
            var plain = BitConverter.GetBytes((long)timestamp);
            var cipher = new byte[plain.Length];
            var tag = new byte[k_TagSize];
            using (var aes = new AesGcm(DeriveTimestampKey(machineId), k_TagSize))
            {
                aes.Encrypt(nonce, plain, cipher, tag);
            }

            var result = new byte[k_NonceSize + cipher.Length + k_TagSize];
            nonce.CopyTo(result, 0);
            cipher.CopyTo(result, k_NonceSize);
            tag.CopyTo(result, k_NonceSize + cipher.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// The timestamp hidden by <see cref="Encrypt"/> with the same machine id; 0 when the value
        /// was made on another machine, altered, or is no such value.
        /// </summary>
        public static long Decrypt(string encrypted, string machineId)
        {
            try
            {
                var data = Convert.FromBase64String(encrypted);
                var cipherLength = data.Length - k_NonceSize - k_TagSize;
                if (cipherLength != sizeof(long))
                {
                    return 0;
                }

                var plain = new byte[cipherLength];
                using (var aes = new AesGcm(DeriveTimestampKey(machineId), k_TagSize))
                {
                    aes.Decrypt(data.AsSpan(0, k_NonceSize), data.AsSpan(k_NonceSize, cipherLength), data.AsSpan(k_NonceSize + cipherLength, k_TagSize), plain);
                }

                return BitConverter.ToInt64(plain, 0);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is CryptographicException)
            {
                return 0;
            }
        }

        // Each part goes in with its length first, so that no two lists of parts give the same input.
        static void AppendPart(IncrementalHash hash, byte[] part)
        {
            hash.AppendData(BitConverter.GetBytes((long)part.Length));
            hash.AppendData(part);
        }

        /// <summary>
        /// HMAC-SHA256, keyed with the request's authorization value, over the message type and the
        /// contents (each preceded by its length) of the first <paramref name="licenseFileCount"/> licence files in order; Base64.
        /// </summary>
        public static string VerifyLicenseFiles(string authorizationCheck, string[] licenseFiles, int licenseFileCount, string messageType)
        {
            using var hmac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(authorizationCheck));
            AppendPart(hmac, Encoding.UTF8.GetBytes(messageType ?? string.Empty));
            for (var i = 0; i < licenseFileCount; i++)
            {
                AppendPart(hmac, File.ReadAllBytes(licenseFiles[i]));
            }

            return Convert.ToBase64String(hmac.GetHashAndReset());
        }
    }
}
