/*
 * Writes an XML activation request to a path, and PrepareDestinationPath builds that path from a
 * folder and a file name; both report through Result.
 */
using System.Xml;
using Quabevia.Licensing.Infrastructure;

namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    public interface ILicenseActivationRequestWriter
    {
        Result WriteRequest(XmlDocument xmlRequest, string path);
        Result<string> PrepareDestinationPath(string folderPath, string activationFileName);
    }
}
