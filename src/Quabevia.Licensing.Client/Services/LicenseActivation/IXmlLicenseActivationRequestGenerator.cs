/*
 * Builds an activation request XML document for a product name and version, or a failed Result.
 */
using System.Xml;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    public interface IXmlLicenseActivationRequestGenerator
    {
        Result<XmlDocument> GenerateRequest(string productName, string productVersion);
    }
}
