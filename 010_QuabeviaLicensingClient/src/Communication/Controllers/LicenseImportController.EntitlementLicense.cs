using System;
using Quabevia.Licensing.Ipc.Messages;

namespace Quabevia.Licensing.Client.Communication.Controllers;

// Placeholder until its own issue: the import of entitlement (.xml) licenses throws NotImplementedException.
public partial class LicenseImportController
{
    private Response ImportEntitlementBasedLicense(LicenseImportRequest request, string licensePath) => throw new NotImplementedException();
}
