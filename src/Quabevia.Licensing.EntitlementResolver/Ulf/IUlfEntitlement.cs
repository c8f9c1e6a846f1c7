/*
 * A read-only view of an entitlement's Ns, Tag, Type and expiry. ValidTo is nullable, unlike the
 * required DateTime on the XML Entitlement.
 */
using System;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Ulf {
    
    public interface IUlfEntitlement {
        string Ns { get; }
        string Tag { get; }
        string Type { get; }
        DateTime? ValidTo { get; }
    }
}
