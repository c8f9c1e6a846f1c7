/*
 * Defines the JSON sent to request a license transaction and the JSON read back. Both factory
 * methods mark the survey as skipped and differ only in the license object placed under serial.
 * The response carries the transaction's Rx and survey details, along with ids for the
 * transaction, the machine and the serial.
 */
using Newtonsoft.Json;

namespace Quabevia.Licensing.Genesis.Models
{
    public class UlfLicenseTransactionRequest
    {
        [JsonProperty("transaction")]
        public TransactionData Transaction { get; set; }

        public class TransactionData
        {
            [JsonProperty("survey_answer")]
            public SurveyAnswer SurveyAnswer { get; set; }

            /// <summary>
            /// Declared as the base type, but Json.NET serializes the actual object, so a
            /// ProLicense here also writes its serial_number.
            /// </summary>
            [JsonProperty("serial")]
            public LicenseInfo LicenseInfo { get; set; }
        }

        public static UlfLicenseTransactionRequest ForPersonalLicense()
        {
            return new UlfLicenseTransactionRequest
            {
                Transaction = new TransactionData
                {
                    SurveyAnswer = new SurveyAnswer { Skipped = true },
                    LicenseInfo = new PersonalLicense()
                }
            };
        }

        /// <summary>
        /// Example: ForProLicense(s) yields a transaction whose serial object has Type
        /// serial_number and serial_number s, with survey_answer.skipped set to true.
        /// </summary>
        public static UlfLicenseTransactionRequest ForProLicense(string serialNumber)
        {
            return new UlfLicenseTransactionRequest
            {
                Transaction = new TransactionData
                {
                    SurveyAnswer = new SurveyAnswer { Skipped = true },
                    LicenseInfo = new ProLicense { SerialNumber = serialNumber }
                }
            };
        }

        public class SurveyAnswer
        {
            [JsonProperty("skipped")]
            public bool Skipped { get; set; }
        }

        public class LicenseInfo
        {
            [JsonProperty("type")]
            public virtual string Type { get; set; }
        }

        public class PersonalLicense : LicenseInfo
        {
            /// <summary>
            /// Subclasses fix Type through an overriding property initializer, so a new instance
            /// already carries its kind without the caller setting it.
            /// </summary>
            public override string Type { get; set; } = "personal";
        }

        public class ProLicense : LicenseInfo
        {
            public override string Type { get; set; } = "serial_number";

            [JsonProperty("serial_number")]
            public string SerialNumber { get; set; }
        }
    }

    public class UlfLicenseTransactionResponse
    {
        [JsonProperty("transaction")]
        public ResponseTransaction Transaction { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("machine_id")]
        public string MachineId { get; set; }

        [JsonProperty("serial_id")]
        public string SerialId { get; set; }

        [JsonProperty("unity_version")]
        public string UnityVersion { get; set; }

        /// <summary>
        /// Read as a plain bool here, unlike the survey_answer object that requests send.
        /// </summary>
        [JsonProperty("survey_answer")]
        public bool SurveyAnswer { get; set; }

        /// <summary>
        /// Properties without JsonProperty, such as Rx and Survey, bind by member name, which
        /// Json.NET matches case-insensitively.
        /// </summary>
        public class ResponseTransaction
        {
            public string Rx { get; set; }
            public TransactionSurvey Survey { get; set; }

            public class TransactionSurvey
            {
                public System.Uri Url { get; set; }
                public bool Required { get; set; }
                public bool Answered { get; set; }
            }
        }
    }
}
