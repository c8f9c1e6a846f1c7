using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;

namespace Quabevia.Licensing.EntitlementResolver.Xml
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Sign an XmlDocument with a given certificate. The document will get a Signature child document appended to the root.
        /// </summary>
        /// <param name="xmlDoc">The document to sign, required</param>
        /// <param name="certificate">The certificate to sign with, required</param>
        /// <param name="refId">The reference id to sign, e.g. "License"</param>
        /// <param name="includePublicKey">If true, include the public part of the certificate in the signature</param>
        /// <exception cref="ArgumentNullException">If document or certificate is null</exception>
        /// <exception cref="ArgumentException">If document is empty or certificate doesn't have a private key</exception>
        /// <exception cref="XmlException">If the document cannot be parsed as xml</exception>
        public static void SignXml(this XmlDocument xmlDoc, X509Certificate2 certificate, string refId = "Terms", bool includePublicKey = false)
        {
            if (xmlDoc == null)
                throw new ArgumentNullException(nameof(xmlDoc));
            if (xmlDoc.DocumentElement == null)
                throw new ArgumentException("XmlDocument cannot be empty", nameof(xmlDoc));
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));
            if (certificate.HasPrivateKey == false)
                throw new ArgumentException("Invalid certificate: the provided certificate doesn't have a private key.", nameof(certificate));

            var signature = xmlDoc.GenerateXmlSignature(certificate, refId, includePublicKey);
            // The signature is imported before appending because it must belong to this document's
            // node tree.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(signature, deep: true));
        }

        /// <summary>
        /// Generate XML signature element for provided certificate and XML document
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="certificate"></param>
        /// <param name="refId"></param>
        /// <param name="includePublicKey"></param>
        /// <returns>The generated XML signature element, containing reference ID list</returns>
        public static XmlElement GenerateXmlSignature(this XmlDocument xmlDoc, X509Certificate2 certificate, string refId, bool includePublicKey = false)
        {
            // The enveloped-signature transform excludes the signature element itself from the
            // digest, so appending it afterwards does not break the signature.
            var signedXml = new SignedXml(xmlDoc) { SigningKey = certificate.PrivateKey };
            var xmlDsigEnvelopedSignatureTransform = new XmlDsigEnvelopedSignatureTransform();
            // The reference points at the element whose Id attribute equals refId, e.g. "Terms"
            // becomes "#Terms".
            var reference = new Reference { Uri = "#" + refId };
            reference.AddTransform(xmlDsigEnvelopedSignatureTransform);
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            // The certificate is added to KeyInfo only after signing; KeyInfo is not part of the
            // signed content.
            if (includePublicKey)
            {
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate, X509IncludeOption.EndCertOnly));
            }
            return signedXml.GetXml();
        }

        /// <summary>
        /// Verify the signature of an XmlDocument. This will throw an InvalidDataException if the signature is wrongly formed
        /// or if the signature it's not signed by the certificate provided in the parameter.
        /// </summary>
        /// <param name="xmlDoc">The document to validate</param>
        /// <param name="trustedCertificate">The certificate that was used to sign the document</param>
        /// <param name="allowDelegation">Whether to allow delegating a subset of license signing to another certificate</param>
        /// <param name="refId">The reference id that we expect a signature for, "Terms" is a default value for licenses.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void ValidateSignature(this XmlDocument xmlDoc, X509Certificate2 trustedCertificate, bool allowDelegation = false, string refId = "Terms")
        {
            if (xmlDoc == null)
                throw new ArgumentNullException(nameof(xmlDoc));
            // A missing certificate throws InvalidOperationException rather than
            // ArgumentNullException.
            if (trustedCertificate == null)
                throw new InvalidOperationException($"Cannot validate signature without certificate. Please set the {nameof(trustedCertificate)} before calling {nameof(ValidateSignature)}");

            var signature = xmlDoc.GetSignatureByReferenceId(refId);

            if (signature == null)
            {
                throw new InvalidDataException("Signature element not found in XML document");
            }

            // Now verify the signature itself ("SignatureValue" tag) using the public key
            var signedXml = new SignedXml(xmlDoc);
            signedXml.LoadXml(signature);

            // Only the first X509Data clause and its first certificate are used; a null KeyInfo
            // certificate list leaves this null.
            var certificatesFromSignature = signedXml.KeyInfo.OfType<KeyInfoX509Data>().FirstOrDefault()?.Certificates
                .Cast<X509Certificate2>()
                .ToArray();
            
            // Delegation is considered only when it is enabled and the signature embeds a
            // certificate; otherwise the trusted certificate must have signed the document.
            if (certificatesFromSignature is { Length: > 0 } && allowDelegation)
            {
                var embeddedCert = certificatesFromSignature.First();
                // The delegation element must itself be signed by the trusted certificate before
                // its key is believed.
                if (xmlDoc.TryGetValidDelegation(trustedCertificate, out var delegationData))
                {
                    var delegation = delegationData.Delegation;
                    var now = DateTime.UtcNow;

                    // The period is inclusive at both ends in UTC; outside it the document is
                    // rejected even if its signature would check.
                    if (delegation.DelegationStart > now || now > delegation.DelegationEnd)
                    {
                        throw new InvalidDataException($"Invalid SigningDelegation: outside " +
                                                       $"of delegation period (DelegationStart: " +
                                                       $"{delegation.DelegationStart:u} - DelegationEnd: " +
                                                       $"{delegation.DelegationEnd:u})");
                    }

                    var delegatedKey = delegation.DelegatedKey;
                    if (string.IsNullOrWhiteSpace(delegatedKey))
                    {
                        throw new InvalidDataException("Invalid SigningDelegation: missing DelegatedKey");
                    }

                    var embeddedCertPublicKey = embeddedCert.GetPublicKeyBase64();

                    // The delegated key is compared as Base64 of the whole raw certificate, so it
                    // must match the embedded certificate exactly, not just its public key.
                    if (delegatedKey != embeddedCertPublicKey)
                    {
                        throw new InvalidDataException("License signature does not match signing delegation DelegatedKey");
                    }

                    // The second argument true checks only the signature value, not the
                    // certificate chain or its validity.
                    if (!signedXml.CheckSignature(embeddedCert, true))
                    {
                        // Throw a descriptive error message that the signature is wrong
                        throw new InvalidDataException("The digital signature is invalid.");
                    }
                    // A valid delegated signature ends validation here, so the trusted certificate
                    // is not required to have signed the main reference.
                    return;
                }
                else if(delegationData.Error != null)
                {
                    // We should have an error message indicating what's wrong
                    throw new InvalidDataException($"An error occurred while parsing the license signing delegation: {delegationData.Error}");
                }
            }
                
            // Doesn't indicate delegation; check that the file is signed according to indicated certificate
            if (!signedXml.CheckSignature(trustedCertificate, true))
            {
                // Throw a descriptive error message that the signature is wrong
                throw new InvalidDataException("The digital signature is invalid.");
            }
                        
        }

        /// <summary>
        /// Lazy: nothing is deserialized until enumerated, and any element that does not
        /// deserialize as TModel yields null instead of being skipped.
        /// </summary>
        public static IEnumerable<TModel> ParseTag<TModel>(this XmlDocument xmlDoc, string tagName) where TModel : class 
        {
            var elems = xmlDoc.GetElementsByTagName(tagName).Cast<XmlElement>();

            var serializer = new XmlSerializer(typeof(TModel));
            foreach (var elem in elems)
            {
                yield return serializer.Deserialize(new XmlNodeReader(elem)) as TModel;
            }
        }

        /// <summary>
        /// Checks if the any node has the "Signature" name
        /// </summary>
        public static bool HasSignatureElement(this XmlDocument xmlDoc)
        {
            // Only direct children of the root are checked, and by qualified name, so a prefixed
            // "ds:Signature" or a nested signature is not found.
            if(xmlDoc?.DocumentElement != null)
            {
                foreach(var node in xmlDoc.DocumentElement.ChildNodes)
                {
                    if(((XmlNode)node).Name == "Signature")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool TryGetValidDelegation(this XmlDocument licenseXml, X509Certificate2 trustedCertificate, out SigningDelegationData delegation)
        {
            delegation = new();

            // More than one SigningDelegation element makes SingleOrDefault throw instead of
            // returning false.
            var signingDelegationXmlElement = licenseXml.GetElementsByTagName(nameof(SigningDelegation))
                .Cast<XmlElement>()
                .SingleOrDefault();

            if (signingDelegationXmlElement == null)
            {
                // No delegation returns false with Error left null, which callers treat as "not
                // delegated" rather than a failure.
                return false;
            }

            delegation.SigningDelegationXmlElement = signingDelegationXmlElement;

            var referenceId = signingDelegationXmlElement.GetAttribute("Id");
            delegation.Signature = licenseXml.GetSignatureByReferenceId(referenceId);

            if (delegation.Signature == null)
            {
                delegation.Error = $"Found delegation but no associated signature";
                return false;
            }

            // The signature is checked relative to the delegation element, not the whole document,
            // so it must reference that element's Id.
            var signedXml = new SignedXml(signingDelegationXmlElement);
            signedXml.LoadXml(delegation.Signature);
            if (!signedXml.CheckSignature(trustedCertificate, true))
            {
                delegation.Error = "Found delegation with invalid signature";
                return false;
            }
            
            var serializer = new XmlSerializer(typeof(SigningDelegation));
            try
            {
                // Deserialization runs only after the signature check, so unsigned delegation
                // content is never read.
                delegation.Delegation = serializer.Deserialize(new XmlNodeReader(signingDelegationXmlElement)) as SigningDelegation;
            }
            catch(Exception ex)
            {
                delegation.Error = $"An error occurred while deserializing the {nameof(SigningDelegation)}: {ex}";
                return false;
            }

            if (delegation.Delegation == null)
            {
                delegation.Error = $"Unable to deserialize {nameof(SigningDelegation)}";
                return false;
            }

            return true;
        }

        public static XmlElement? GetSignatureByReferenceId(this XmlDocument licenseXml, string referenceId)
        {
            // Matches the signature element in the XML-DSig namespace, but "Reference" is looked
            // up by qualified name, so prefixed references are not matched; the first signature
            // referencing the Id wins.
            return licenseXml.GetElementsByTagName(nameof(Signature), "http://www.w3.org/2000/09/xmldsig#")
                .Cast<XmlElement>()
                .FirstOrDefault(signature =>
                    signature.GetElementsByTagName("Reference").Cast<XmlElement>().Any(refXml =>
                        refXml.GetAttribute("URI") == "#" + referenceId));
        }

        public static string GetPublicKeyBase64(this X509Certificate2 certificate)
        {
            // This is the whole DER certificate, not only its public key.
            return Convert.ToBase64String(certificate.RawData);
        }

        public static async Task SaveWithoutSelfClosingTagSpaces(this XmlDocument xmlDoc, Stream destination)
        {
            // Sadly, there's no API to control that empty tags should NOT be written as self-closing tags,
            // so we need to use string manipulation to fix it instead.
            var xmlString = xmlDoc.OuterXml.Replace(" />", "/>");
            // UTF-8 without a byte-order mark; leaveOpen keeps the caller's stream usable after
            // writing.
            await using var writer = new StreamWriter(destination, new UTF8Encoding(false), 4096, leaveOpen: true);
            await writer.WriteAsync(xmlString).ConfigureAwait(false);
        }

        /// <summary>
        /// Try and find an element in the provided xpath in `source` and appends it as a child of `destination`
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        /// <param name="xpath"></param>
        /// <returns>True if the source could be found and appended as a child of destination</returns>
        public static bool TryAppendExternalChild(this XmlElement destination, XmlDocument source, string xpath)
        {
            var sourceNode = source.SelectSingleNode(xpath);
            if (sourceNode == null)
            {
                return false;
            }
            
            // We need to import it to the other document
            destination.AppendChild(destination.OwnerDocument.ImportNode(sourceNode, true));
            return true;
        }
    }
}
