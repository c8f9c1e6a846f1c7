/*
 * Reads a signed ULF XML file and turns its License element into a read-only model of serials,
 * machine bindings, dates, numeric feature flags and entitlements. Parse checks the path, reads
 * the file with a required signature and no schema validation, and then builds the model.
 * FeatureMap is built once from every UlfLicenseFeatures value through ToEntitlements.
 * Construction fails with InvalidDataException when the license has no machine bindings.
 */
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.Xml;
using Quabevia.Licensing.Platform.FileSystem;

namespace Quabevia.Licensing.EntitlementResolver.Ulf
{
    /// <summary>
    /// Marks the set of supported entitlements a ULF entitlement features should expand to
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class EntitlementMappingAttribute : Attribute
    {
        /// <summary>
        /// The attribute allows multiple uses, so one field can carry several of these, each naming
        /// one entitlement.
        /// </summary>
        public string EntitlementName { get; }

        public EntitlementMappingAttribute(string entitlementName)
        {
            EntitlementName = entitlementName;
        }
    }


    /// <summary>
    /// Parse and model a UniversalLicensingFile (aka ULF) file so that we can expand it into an
    /// entitlement file
    /// </summary>
    public class UlfLicense
    {
        /// <summary>
        /// Mapping of UlfLicenseFeatures -> Entitlement names.
        /// 
        /// UlfLicenseFeatures are the mapping from the numeric values in the ulf file to what they represent, e.g Pro/Plus/EXP
        /// Entitlement names are the mapping from Pro/Plus/EXP UlfLicenseFeatures to Quabevia entitlements, such as:
        /// "Trial-IND" and "Trial-PERSONAL"
        /// </summary>
        internal static readonly IReadOnlyDictionary<UlfLicenseFeatures, ISet<string>> FeatureMap = Enum.GetValues(typeof(UlfLicenseFeatures))
            .Cast<UlfLicenseFeatures>()
            .ToDictionary(feature => feature, feature => feature.ToEntitlements());


        public static UlfLicense Parse(string ulfFilePath, X509Certificate2 signingCert)
        {
            // Both a null path and an empty path throw here, before any file access.
            if (string.IsNullOrEmpty(ulfFilePath))
            {
                throw new ArgumentNullException(ulfFilePath);
            }

            if (!File.Exists(ulfFilePath))
            {
                throw new FileNotFoundException("Couldn't find the license file", ulfFilePath);
            }

            // The using declaration disposes the stream when Parse returns, after Read has
            // finished with it.
            using var ulfStream = File.OpenRead(ulfFilePath);
            var xmlUlf = new UlfXmlReader(new UlfLicenseXmlSchemaValidator(signingCert))
                .Read(ulfStream, requireSignature: true, validateSchema: false);
            
            // The object initializer runs after the constructor, so it replaces the default
            // QuabeviaPaths.UlfLicensePath with the actual file path.
            return new UlfLicense(xmlUlf){ Path = ulfFilePath };
        }
        
        private class UlfEntitlement : IUlfEntitlement
        {
            public string Ns { get; set; }
            public string Tag { get; set; }
            public string Type { get; set; }
            public DateTime? ValidTo { get; set; }
        }

        /// <summary>
        /// This is set to the moment of construction, not read from the file.
        /// </summary>
        public DateTime LastUpdateTime { get; } = DateTime.UtcNow;

        /// <summary>
        /// Keyed by numeric binding id. The MachineBinding properties read and write through this
        /// dictionary.
        /// </summary>
        private Dictionary<int, string> m_MachineBindings;

        /// <summary>
        /// Construct a new <see cref="UlfLicense"/> from a provided license file
        /// </summary>
        /// <param name="ulfXmlLicense">The license to construct from, must not be null</param>
        public UlfLicense(UlfLicenseXml ulfXmlLicense)
        {
            if (ulfXmlLicense == null)
            {
                throw new ArgumentNullException(nameof(ulfXmlLicense));
            }

            var xmlLicense = ulfXmlLicense.License;

            SerialMasked = xmlLicense.SerialMasked?.Value;
            // DeveloperData is base64. Its decoded tail becomes the raw serial, and a missing
            // element gives an empty string.
            SerialRaw = GetSerialNumberFromDeveloperData(xmlLicense.DeveloperData?.Value);
            SerialHash = xmlLicense.SerialHash?.Value;

            // This is true only when the element exists, ValueSpecified is true and Value is true.
            // A missing element gives false.
            NoHardwareCheck = xmlLicense.NoHardwareCheck is { ValueSpecified: true, Value: true };
            // This must run before anything reads MachineBindings, because it creates the
            // dictionary. It throws when no bindings are specified.
            InitBindings(xmlLicense);
            
            StartDate = xmlLicense.StartDate?.ParseDate();
            StopDate = xmlLicense.StopDate?.ParseDate();
            UpdateDate = xmlLicense.UpdateDate?.ParseDate();
            Path = QuabeviaPaths.UlfLicensePath;
            // Duplicate feature values collapse into one entry. Without FeaturesSpecified the set
            // is empty, not null.
            LicenseFlags = xmlLicense.FeaturesSpecified
                ? xmlLicense.Features.Select(f => f.Value).ToHashSet()
                : new HashSet<int>();
            // A missing FinalizeController becomes an empty string, so callers never see null.
            FinalizeController = xmlLicense.FinalizeController?.Value != null ? xmlLicense.FinalizeController?.Value : string.Empty;
            LastActivationDate = xmlLicense.LastActivationDate?.Value;
            // UlfEntitlement does not override equality, so two entries with the same fields are
            // both kept.
            UlfEntitlements = new HashSet<IUlfEntitlement>();
            if (xmlLicense.EntitlementsSpecified)
            {
                foreach (var ent in xmlLicense.Entitlements)
                {
                    UlfEntitlements.Add(new UlfEntitlement
                    {
                        Ns = ent.Ns,
                        Tag = ent.Tag,
                        Type = ent.Type,
                        ValidTo = ent.ValidTo
                    });
                }
            }

            // The time stamps come from the outer ULF element, not from License.
            TimeStamp = ulfXmlLicense.TimeStamp?.Value;
            TimeStamp2 = ulfXmlLicense.TimeStamp2?.Value;
        }

        private void InitBindings(ActivationLicenseFile.Xml.Schema.License xmlLicense)
        {
            m_MachineBindings = new Dictionary<int, string>();

            if (!xmlLicense.MachineBindingsSpecified)
            {
                throw new InvalidDataException("No machine bindings found in the license");
            }
                

            foreach (var binding in xmlLicense.MachineBindings)
            {
                // Every binding is stored, including ids the switch does not handle. A repeated
                // key keeps its last value.
                m_MachineBindings[binding.Key] = binding.Value;
                switch (binding.Key)
                {
                    case (int)MachineBindingId.CpuId:
                        MachineBinding1 = binding.Value;
                        break;
                    case (int)MachineBindingId.CpuBoard:
                        MachineBinding2 = binding.Value;
                        break;
                    case (int)MachineBindingId.MacAddress:
                        MachineBinding4 = binding.Value;
                        break;
                    case (int)MachineBindingId.HostId:
                        MachineBinding5 = binding.Value;
                        break;
                }
            }
        }

        public string SerialRaw { get; }

        public string SerialMasked { get; }

        public string SerialHash { get; }

        public IReadOnlyDictionary<int, string> MachineBindings => m_MachineBindings;

        /// <summary>
        /// The getters return null when the key is absent. The internal setters need the dictionary
        /// that InitBindings creates.
        /// </summary>
        public string MachineBinding1 { get => MachineBindings.TryGetValue(1, out var m) ? m : null; internal set => m_MachineBindings[1] = value; }

        public string MachineBinding2 { get => MachineBindings.TryGetValue(2, out var m) ? m : null; internal set => m_MachineBindings[2] = value; }

        public string MachineBinding4 { get => MachineBindings.TryGetValue(4, out var m) ? m : null; internal set => m_MachineBindings[4] = value; }

        public string MachineBinding5 { get => MachineBindings.TryGetValue(5, out var m) ? m : null; internal set => m_MachineBindings[5] = value; }

        public bool NoHardwareCheck { get; }

        public DateTime? StartDate { get; }

        public DateTime? StopDate { get; }

        public DateTime? UpdateDate { get; }

        public DateTime? LastActivationDate { get; }

        public string Path { get; private set; }

        public string FinalizeController { get; private set; }

        public ISet<int> LicenseFlags { get; }

        public ISet<IUlfEntitlement> UlfEntitlements { get; }

        public string TimeStamp { get; }
        public string TimeStamp2 { get; }

        private static string GetSerialNumberFromDeveloperData(string developerData)
        {
            if (developerData == null)
            {
                return string.Empty;
            }

            // FromBase64String throws FormatException on input that is not valid base64.
            var bytesData = Convert.FromBase64String(developerData);

            // skip 4 bytes and get name
            return Encoding.UTF8.GetString(bytesData.Skip(4).ToArray());
        }
    }
}
