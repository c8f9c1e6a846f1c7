/*
 * Maps an XML document with a Transaction root element to its Rx text and the survey's Answered
 * flag.
 */
using System.Xml.Serialization;

namespace Quabevia.Licensing.Genesis.Models
{
    [XmlRoot("Transaction")]
    public class LicenseResponse
    {
        public Survey Survey { get; set; }

        public string Rx { get; set; }
    }

    public class Survey
    {
        public bool Answered { get; set; }
    }
}
