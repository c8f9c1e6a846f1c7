using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.License.Xml.Schema;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Server.Shared;

namespace Quabevia.Licensing.EntitlementResolver.License
{
	/// <summary>
	/// Parses the license xml file or manual license xml string input. File can also contain a leaseToken. Otherwise, the license is assumed to be a perpetual NL license.
	/// </summary>
	public class QuabeviaLicense
	{
        /// <summary>
        /// Basic constructor for link license any perpetual or time limited NL license file
        /// </summary>
        /// <param name="licenseFilePath">path to any perpetual or time limited NL license file</param>
        /// <param name="certificate">public key certificate for validating the license file.</param>
        /// <param name="allowDelegation">allow one time delegation of lease</param>
        public QuabeviaLicense(string licenseFilePath, X509Certificate2 certificate, bool allowDelegation = false)
        {
            // Stored first because ReadAndParseLicense builds the validator from it.
            m_AllowDelegation = allowDelegation;

            // Only this constructor sets Path from the caller; the stream constructor leaves it
            // null.
            Path = licenseFilePath ?? throw new ArgumentNullException(nameof(licenseFilePath));
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));


            //
            // read from file
            //

            var fileInfo = new FileInfo(licenseFilePath);

            if (!fileInfo.Exists)
                throw new FileNotFoundException("Couldn't find the license file", licenseFilePath);


            using (var stream = new FileStream(licenseFilePath, FileMode.Open, FileAccess.Read){Position = 0})
            {
                // Groups carry this as their last-update time, so a file-based license reports the
                // file's last write time while a stream-based one reports construction time.
                m_LastUpdate = fileInfo.LastWriteTimeUtc;
                ReadAndParseLicense(stream, certificate);
            }
        }

		/// <summary>
		/// Basic constructor for any perpetual or time limited NL license file
		/// </summary>
		/// <param name="licenseStream">a memory stream containing the license xml</param>
		/// <param name="certificate">public key certificate for validating the license file.</param>
		/// <param name="allowDelegation">allow one time delegation of lease</param>
		public QuabeviaLicense(Stream licenseStream, X509Certificate2 certificate, bool allowDelegation = false)
		{
			if (licenseStream == null)
				throw new ArgumentNullException(nameof(licenseStream));
			if (certificate == null)
				throw new ArgumentNullException(nameof(certificate));

			m_AllowDelegation = allowDelegation;

			m_LastUpdate = DateTime.UtcNow;
			ReadAndParseLicense(licenseStream, certificate);
		}


		/// <summary>
		/// Takes an already parsed license, so no certificate is involved here and delegation stays
		/// off.
		/// </summary>
		internal QuabeviaLicense(Xml.Schema.License license, String filePath = "QuabeviaEntitlementLicense.xml")
		{
			Path = filePath;
			m_LastUpdate = DateTime.UtcNow;
			ParseLicense(license);
		}

		/// <summary>
		/// Path to the processed QuabeviaLicense xml
		/// </summary>
		public string Path { get; }

		/// <summary>
		/// List of entitlement groups within.
		/// </summary>
		public IEnumerable<QuabeviaLicenseEntitlementGroup> EntitlementGroups { get; private set; }

		/// <summary>
		/// Revocations (if any) listed in the file.
		/// </summary>
		public IEnumerable<Revocation> Revocations { get; private set; }


		/// <summary>
		/// Optional LicenseType (ie Permanent, Floating
		/// </summary>
		public Xml.Schema.LicenseType LicenseType { get; private set; }

		/// <summary>
		/// Optional product identifier (ie Editor)
		/// </summary>
		public ProductType ProductType { get; private set; }

		/// <summary>
		/// Does this license allow LSD (local 'delegation')
		/// </summary>
		public bool IsLsd => m_AllowDelegation;

		/// <summary>
		/// An lease token (if any) that is stored in the file.
		/// </summary>
		public string LeaseToken { get; private set; }


		private void ReadAndParseLicense(Stream licenseStream, X509Certificate2 certificate)
		{
			// The validator is built from the certificate and the delegation flag, so both must be
			// set before Read is called.
			var validator = new LicenseXmlSchemaValidator(certificate)
			                     {
				                     AllowDelegation = m_AllowDelegation
			                     };
			var reader = new LicenseXmlReader(validator);

			var license = reader.Read(licenseStream, true, false);
			ParseLicense(license);
		}


		/// <summary>
		/// Revocations is a deferred projection; each enumeration creates new Revocation objects,
		/// which still compare equal by id.
		/// </summary>
		private void ParseLicense(Xml.Schema.License license)
		{
            // convert the xml revocation objects into revocation class objects
            if (license.Revocations == null || !license.Revocations.Any())
                Revocations = Enumerable.Empty<Revocation>();
            else
                Revocations = license.Revocations.Select(x => new Revocation(x.Id, x.Reason));

            //
            // convert xml product groups into parsed product groups.
            //
            if (license.EntitlementGroups == null || license.EntitlementGroups.Any() == false)
			{
				EntitlementGroups = Enumerable.Empty<QuabeviaLicenseEntitlementGroup>();
			}
			else
			{
				EntitlementGroups = ParseEntitlementGroups(license);
			}

            // set the license type
			LicenseType = license.LicenseType;

            // load the next lease token string
            LeaseToken = license.LeaseToken;
            
			// ProductType comes from the first entitlement group only; other groups' product types
			// are not consulted here.
			if (license.EntitlementGroups == null 
                || license.EntitlementGroups.Count() == 0
                || license.EntitlementGroups.FirstOrDefault() == null 
                || string.IsNullOrEmpty(license.EntitlementGroups.FirstOrDefault().ProductType))
			{
				ProductType = ProductType.None;
			}
			else
			{
				// Enum.Parse is case-sensitive and throws ArgumentException for a name that is not
				// a ProductType member, failing the whole parse.
				ProductType = (ProductType)Enum.Parse(typeof(ProductType), license.EntitlementGroups.FirstOrDefault().ProductType);
			}
		}

		/// <summary>
		/// Open a server license
		/// </summary>
		/// <param name="licenseFilePath"></param>
		/// <returns></returns>
		public static QuabeviaLicense GetServerLicense(string licenseFilePath, X509Certificate2 lsdCert)
		{
			// Behaves exactly like GetEntitlementLicense; only GetLicense turns delegation on.
			return new QuabeviaLicense(licenseFilePath, lsdCert);
		}

		/// <summary>
		/// Open an entitlement license
		/// </summary>
		/// <param name="licenseFilePath"></param>
		/// <returns></returns>
		public static QuabeviaLicense GetEntitlementLicense(string licenseFilePath, X509Certificate2 quabeviaPublicCert)
		{
			return new QuabeviaLicense(licenseFilePath, quabeviaPublicCert);
		}

        /// <summary>
        /// Open an LSD license
        /// </summary>
        public static QuabeviaLicense GetLicense(string licenseFilePath, X509Certificate2 lsdCert)
        {
            return new QuabeviaLicense(licenseFilePath, lsdCert, true);
        }

		#region Parse

		private IEnumerable<QuabeviaLicenseEntitlementGroup> ParseEntitlementGroups(
			Xml.Schema.License license)
		{
			var entitlementGroups = new List<QuabeviaLicenseEntitlementGroup>();
			foreach (var xmlEntitlementGroup in license.EntitlementGroups)
			{
				// ToDictionary throws if two identifiers in one context share a Type.
				var identifiers = xmlEntitlementGroup.Context.Identifiers
				                                     .ToDictionary(x => x.Type, x => x.Id.FormatXmlUnEscape());
				var entitlements = xmlEntitlementGroup.Entitlements.Select(ResolverExtensions.ToEntitlement);
				// Every group receives the license-level type, lease token, allowed projects and
				// whitelist features, plus the shared path and last-update time.
				var entitlementGroup = new QuabeviaLicenseEntitlementGroup(Path, m_LastUpdate, xmlEntitlementGroup.Id,
					xmlEntitlementGroup.Context.StartDate, xmlEntitlementGroup.Context.EndDate, xmlEntitlementGroup.Context.UpdateDate, xmlEntitlementGroup.LastActivationDate, entitlements, identifiers, license.LicenseType, xmlEntitlementGroup.Product, xmlEntitlementGroup.ProductType,
					license.LeaseToken, license.AllowedProjects, license.WhiteListFeatures);

				entitlementGroups.Add(entitlementGroup);
			}

			return entitlementGroups;
		}

		#endregion
		private readonly bool m_AllowDelegation;
		private readonly DateTime m_LastUpdate;
	}
}
