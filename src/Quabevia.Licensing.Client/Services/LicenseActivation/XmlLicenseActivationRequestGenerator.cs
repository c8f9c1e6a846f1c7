/*
 * Builds a license activation request as an XmlDocument from a product name, product version and
 * machine context values. GenerateRequest calls InitializeLicenseActivation, which validates the
 * input, fills a Root object from the context provider and sets a machine ID, and then converts
 * that object to XML. Input and provider problems come back as failed Result values rather than
 * exceptions, and the error is logged. The context provider and runtime info are stored at
 * construction and read again on each request.
 */
using System;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Logging;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.Xml;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.EntitlementContext;


namespace Quabevia.Licensing.Client.Services.LicenseActivation
{
    /// <summary>
    /// Builds the XML activation request from machine context values supplied by the context
    /// provider.
    /// </summary>
    public class XmlLicenseActivationRequestGenerator : IXmlLicenseActivationRequestGenerator
    {
        /// <summary>
        /// The doubled braces become literal {0} and {1} placeholders, with the newline fixed when
        /// the type initializes; for example "serialize" and "bad state" give "Exception caught
        /// while trying to serialize License Activation Request." followed by a line with "Details:
        /// bad state".
        /// </summary>
        private static readonly string k_ExceptionMessageTemplate =
            $"Exception caught while trying to {{0}} License Activation Request.{Environment.NewLine} Details: {{1}}";

        private readonly ILogger<XmlLicenseActivationRequestGenerator> m_Logger;
        /// <summary>
        /// Not checked in the constructor, so a null provider is only reported when GenerateRequest
        /// runs.
        /// </summary>
        private IContextProvider m_ContextProvider;
        private IRuntimeInfo m_RuntimeInfo;

        public XmlLicenseActivationRequestGenerator(ILogger<XmlLicenseActivationRequestGenerator> logger, IContextProvider context, IRuntimeInfo? runtimeInfo = null)
        {
            m_Logger = logger;
            m_ContextProvider = context;
            // Falls back to the platform runtime info when none is injected, which keeps the
            // dependency optional for callers.
            m_RuntimeInfo = runtimeInfo ?? PlatformHelper.RuntimeInfo;
        }

        /// <summary>
        /// Only XmlException and InvalidOperationException are turned into failures here; any other
        /// exception, such as one thrown by the context provider or the machine ID generator,
        /// propagates to the caller.
        /// </summary>
        public Result<XmlDocument> GenerateRequest(
            string productName,
            string productVersion)
        {
            m_Logger.LogInformation("Generating License Activation Request...");
            try
            {
                var rootValue = InitializeLicenseActivation(productName, productVersion);
                if (rootValue.Success)
                {
                    // Serialization errors from this conversion surface as XmlException or
                    // InvalidOperationException and are turned into failed results below.
                    var xmlContent = XmlUtils.ConvertToXmlDoc(rootValue.Value);

                    m_Logger.LogInformation("License Activation Request generated");
                    return Result.Ok(xmlContent);
                }

                // The validation or provider message is logged and then returned unchanged as the
                // failure error.
                m_Logger.LogError(rootValue.Error);

                return Result.Fail<XmlDocument>(rootValue.Error);
            }
            catch (XmlException xmlException)
            {
                // The verb phrase fills {0} so the message says which step failed, here parsing
                // rather than serializing.
                var exceptionMessage = string.Format(k_ExceptionMessageTemplate, "parse XML for", xmlException.Message);
                m_Logger.LogError(xmlException, exceptionMessage);

                return Result.Fail<XmlDocument>(exceptionMessage);
            }
            catch (InvalidOperationException opException)
            {
                var exceptionMessage = string.Format(k_ExceptionMessageTemplate, "serialize", opException.Message);
                m_Logger.LogError(opException, exceptionMessage);

                return Result.Fail<XmlDocument>(exceptionMessage);
            }
        }

        /// <summary>
        /// Whitespace-only values count as empty; both empty gets its own message.
        /// </summary>
        private static Result ValidateInput(string productName, string productVersion)
        {
            // The combined case must come first; otherwise ("", " ") would only report the missing
            // name, while ("App", "") still reaches the version check.
            if (string.IsNullOrWhiteSpace(productName) && string.IsNullOrWhiteSpace(productVersion))
            {
                return Result.Fail("Product name and Product version can't both be empty");
            }

            if (string.IsNullOrWhiteSpace(productName))
            {
                return Result.Fail("Product name can't be empty.");
            }

            if (string.IsNullOrWhiteSpace(productVersion))
            {
                return Result.Fail("Product version can't be empty.");
            }

            return Result.Ok();
        }

        /// <summary>
        /// Input is validated before the provider null check, so invalid input with a null provider
        /// reports the input error.
        /// </summary>
        private Result<Root> InitializeLicenseActivation(string productName, string productVersion)
        {
            var inputValidationResult = ValidateInput(productName, productVersion);
            if (!inputValidationResult.Success)
            {
                return Result.Fail<Root>(inputValidationResult.Error);
            }

            // Guards every later provider call, including Dump and the machine ID lookup.
            if (m_ContextProvider == null)
            {
                return Result.Fail<Root>("Context provider is null.");
            }

            // A missing user name becomes an empty string, while other missing values stay null
            // via GetValueOrNull.
            if (!m_ContextProvider.TryGetValue("EnvironmentUser", out string userName))
            {
                userName = string.Empty;
            }

            // MachineID starts empty and is only given a value once the rest of the request is
            // built.
            var rootValue = new Root
            {
                License = new License
                {
                    MachineID = new StringValue(),
                    Context = new ContextWithoutDates(),
                },
                SystemInfo = new SystemInfo
                {
                    ProductName = productName,
                    ProductVersion = productVersion,
                    ComputerModel = m_ContextProvider.GetValueOrNull("DeviceModel"),
                    IsoCode = m_ContextProvider.GetValueOrNull("SystemLanguageISO"),
                    ComputerName = m_ContextProvider.GetValueOrNull("DeviceName"),
                    OperatingSystem = m_ContextProvider.GetValueOrNull("OperatingSystem"),
                    ProcessorCount = m_ContextProvider.GetValueOrNull("ProcessorCount"),
                    ProcessorType = m_ContextProvider.GetValueOrNull("ProcessorType"),
                    UserName = userName,
                    OperatingSystemNumeric = m_ContextProvider.GetValueOrNull("OperatingSystemNumeric"),
                    PhysicalMemoryMB = m_ContextProvider.GetValueOrNull("PhysicalMemoryMB"),
                },
            };

            // Every context value, including those already copied into SystemInfo, is also listed
            // as an identifier.
            var systemInfoValues = m_ContextProvider.Dump();
            // Each key and value pair maps to an Identifier, for example key "DeviceName" with
            // value "LAB-PC" gives Type "DeviceName" and Id "LAB-PC".
            rootValue.License.Context.Identifiers.AddRange(systemInfoValues.Select(kv => new Identifier { Type = kv.Key, Id = kv.Value }));

            // A new generator is created on each call from the runtime info chosen in the
            // constructor.
            var generator = new MachineIdGenerator(m_RuntimeInfo);
            // The machine ID is derived from the same context, so it is set last after the rest of
            // the request is filled.
            rootValue.License.MachineID.Value = generator.GetMachineId(m_ContextProvider);

            // Reached only after all fields are set, so a successful result always carries a
            // machine ID from the generator.
            return Result.Ok(rootValue);
        }
    }
}
