using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Utilities.Parser
{
    public static class XmlStreamParser
    {
        /// <summary>
        /// Reads the whole stream and parses it as a ULF document. Text that is not such a document
        /// gives a failed result. No signature is checked here.
        /// </summary>
        public static async Task<Result<UlfLicenseXml>> ReadXml(this Stream stream)
        {
            try
            {
                using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                buffer.Position = 0;
                var serializer = new XmlSerializer(typeof(UlfLicenseXml));
                return Result.Ok((UlfLicenseXml)serializer.Deserialize(buffer));
            }
            catch (Exception ex)
            {
                return Result.Fail<UlfLicenseXml>($"Unable to read the license XML: {ex.InnerException?.Message ?? ex.Message}");
            }
        }
    }
}
