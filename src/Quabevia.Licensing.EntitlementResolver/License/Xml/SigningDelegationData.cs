/*
 * Holds a signing delegation as its XML element and parsed form, along with its signature element
 * and an error message.
 */
using System.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License.Xml;
using Schema;

public class SigningDelegationData
{
    public XmlElement SigningDelegationXmlElement { get; set; }
    public SigningDelegation Delegation { get; set; }
    public XmlElement Signature { get; set; }
    public string Error { get; set; }
}
