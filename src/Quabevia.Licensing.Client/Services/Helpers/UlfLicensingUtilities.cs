/*
 * Builds, reads and checks ULF license XML tied to this machine. GenerateUlfLicenseRequest fills a
 * request with the machine ID, version, system info and whichever legacy machine bindings the
 * context and OS allow. InsertTimestamps stamps a license with the current time, encrypted under
 * the machine ID and, on Windows 10 or later, under a second ID as well. ValidateLicenseData
 * checks those stamps for licenses that have an end date and hardware checks, then asks an
 * IContextValidator whether the machine bindings match. The ReadUlf overloads parse a stream or a
 * file through a schema validator built from the public certificate and report failures as Result
 * values.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Quabevia.Licensing.EntitlementContext;
using Quabevia.Licensing.EntitlementResolver;
using Quabevia.Licensing.EntitlementResolver.ActivationLicenseFile.Xml.Schema;
using Quabevia.Licensing.EntitlementResolver.License.Xml;
using Quabevia.Licensing.EntitlementResolver.Ulf;
using Quabevia.Licensing.Infrastructure;
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.SystemInfo;

namespace Quabevia.Licensing.Client.Services.Helpers
{
    public static class UlfLicensingUtilities
    {
        public static UlfLicenseXml GenerateUlfLicenseRequest(
            IContextProvider context,
            string quabeviaVersion,
            IRuntimeInfo runtimeInfo
        )
        {
            // A missing EnvironmentUser entry is replaced with an empty string, so the variable is
            // never left unset for SetSystemInfo.
            if (!context.TryGetValue("EnvironmentUser", out var environmentUser))
            {
                environmentUser = string.Empty;
            }

            // A null runtimeInfo falls back to PlatformHelper.RuntimeInfo. The same resolved
            // object then serves both the machine ID and AddMachineBindings, which reads it
            // without a null check.
            if (runtimeInfo == null)
            {
                runtimeInfo = PlatformHelper.RuntimeInfo;
            }

            var licenseXml = new UlfLicenseXml
            {
                License = new License
                {
                    Id = "Terms",
                    MachineID = new StringValue {Value = context.GetMachineId(runtimeInfo)},
                    UnityVersion = new StringValue {Value = quabeviaVersion},
                }
            };

            licenseXml.SetSystemInfo(context, environmentUser, quabeviaVersion);

            AddMachineBindings(licenseXml, context, runtimeInfo);

            return licenseXml;
        }

        /// <summary>
        /// Adds bindings with keys 1, 2, 4 and 5, in that order, each only when the context has the
        /// entry and it is non-empty. Key 4 is added only on Windows. Key 5 is added on Windows, or
        /// on macOS only when binding 1 is missing or empty; for example, on macOS with binding 1
        /// set, key 5 is skipped. On other systems key 5 is never added.
        /// </summary>
        private static void AddMachineBindings(this UlfLicenseXml licenseXml, IContextProvider ctx, IRuntimeInfo runtimeInfo)
        {
            var machineBindings = licenseXml.License.MachineBindings;
            if (ctx.TryGetValue("Legacy.MachineBinding1", out var machineBinding1))
            {
                if (!string.IsNullOrEmpty(machineBinding1))
                {
                    machineBindings.Add(new Binding() {Key = 1, Value = machineBinding1});
                }
            }

            if (ctx.TryGetValue("Legacy.MachineBinding2", out var machineBinding2))
            {
                if (!string.IsNullOrEmpty(machineBinding2))
                {
                    machineBindings.Add(new Binding() {Key = 2, Value = machineBinding2});
                }
            }

            if (runtimeInfo.IsWindows)
            {
                if (ctx.TryGetValue("Legacy.MachineBinding4", out var machineBinding4))
                {
                    if (!string.IsNullOrEmpty(machineBinding4))
                    {
                        machineBindings.Add(new Binding() {Key = 4, Value = machineBinding4});
                    }
                }
            }

            if (ctx.TryGetValue("Legacy.MachineBinding5", out var machineBinding5))
            {
                if (!string.IsNullOrEmpty(machineBinding5))
                {
                    // If the Legacy.MachineBinding1 lookup failed, machineBinding1 holds null,
                    // which IsNullOrEmpty treats like an empty value.
                    if (runtimeInfo.IsWindows || (runtimeInfo.IsOSX && string.IsNullOrEmpty(machineBinding1)))
                    {
                        machineBindings.Add(new Binding() {Key = 5, Value = machineBinding5});
                    }
                }
            }
        }

        /// <summary>
        ///     Insert a timestamp into the license file. Used for 'borrowing' a license, also used when verifying
        ///     whether a borrowed license file has been tampered with.
        /// </summary>
        public static void InsertTimestamps(
            this UlfLicenseXml license,
            IContextProvider context,
            IRuntimeInfo runtimeInfo
        )
        {
            // Current UTC time in Unix seconds, narrowed to int; both stamps below encrypt this
            // same value.
            var timestamp = (int) new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();

            var machineId = context.GetMachineId(runtimeInfo);
            var encryptedTimestamp = LicenseEncryption.Encrypt(timestamp, machineId);

            license.TimeStamp = new StringValue {Value = encryptedTimestamp};

            // On Windows 10 or later, a second copy is encrypted with GetMachineId2 into
            // TimeStamp2, matching the check in ValidateTimeStamps. On other systems TimeStamp2 is
            // left as it was.
            if (runtimeInfo.IsWindows10OrGreater)
            {
                machineId = context.GetMachineId2();
                encryptedTimestamp = LicenseEncryption.Encrypt(timestamp, machineId);
                license.TimeStamp2 = new StringValue {Value = encryptedTimestamp};
            }
        }

        public static Result ValidateLicenseData(
            this UlfLicense license,
            IContextProvider context,
            IContextValidator contextValidator,
            IRuntimeInfo runtimeInfo
        )
        {
            // Wraps the license so that ValidTo can be read and the context validator gets a group
            // to compare against this machine.
            var containerResult = new UlfLicenseEntitlementGroup(license);

            // Timestamps are checked only for licenses that have an end date and no
            // NoHardwareCheck flag. A timestamp failure is returned before the binding check runs.
            if (containerResult.ValidTo.HasValue && !license.NoHardwareCheck)
            {
                var timeStampValidationResult = ValidateTimeStamps(
                    runtimeInfo,
                    context,
                    license.TimeStamp,
                    license.TimeStamp2
                );
                if (!timeStampValidationResult.Success)
                {
                    return timeStampValidationResult;
                }
            }

            return contextValidator.IsValidInContext(containerResult)
                ? Result.Ok()
                : Result.Fail("Machine bindings don't match");
        }

        /// <summary>
        /// Checks TimeStamp against GetMachineId. On Windows 10 or later it also checks TimeStamp2
        /// against GetMachineId2, but only when TimeStamp2 is present, so a missing TimeStamp2
        /// passes.
        /// </summary>
        private static Result ValidateTimeStamps(
            IRuntimeInfo runtimeInfo,
            IContextProvider context,
            string encryptedTimestamp,
            string encryptedTimestamp2
        )
        {
            var machineId = context.GetMachineId(runtimeInfo);
            if (!VerifyTimeStamp(encryptedTimestamp, machineId))
            {
                return Result.Fail("TimeStamp validation failed");
            }

            if (runtimeInfo.IsWindows10OrGreater)
            {
                if (encryptedTimestamp2 != null)
                {
                    machineId = context.GetMachineId2();
                    if (!VerifyTimeStamp(encryptedTimestamp2, machineId))
                    {
                        return Result.Fail("TimeStamp2 validation failed");
                    }
                }
            }

            return Result.Ok(); // #252195 old UTS licenses don't have time2, but we wont check for that
        }

        /// <summary>
        /// A null stamp counts as valid. Otherwise the decrypted value must be positive and no more
        /// than one day (86400 seconds) in the future. For example, with now = 1,000,000, a stamp
        /// of 1,080,000 passes (1,000,000 &gt; 993,600), while 1,090,000 fails (1,000,000 &gt;
        /// 1,003,600 is false).
        /// </summary>
        private static bool VerifyTimeStamp(string encryptedTimestamp, string machineId)
        {
            // UTS licenses do not encrypt/timestamp MID2. This is OK for these licenses.
            // since UTS only works on Windows 8,8.1,10,11, all these platforms have UUID4 available, and will always have a MID2.
            // so not triple-checking MIDs is fine in this case.
            if (encryptedTimestamp is null)
            {
                return true;
            }

            var decryptedTimestamp = LicenseEncryption.Decrypt(encryptedTimestamp, machineId);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            return decryptedTimestamp > 0 && now > decryptedTimestamp - TimeSpan.FromDays(1).TotalSeconds;
        }

        public static Result<UlfLicenseXml> ReadUlfLicenseXml(
            Stream ulfStream,
            ILicensePublicKeyCertificateStore certificateStore
        )
        {
            try
            {
                // certificateStore may be null, in which case a null certificate is handed to the
                // schema validator. Any exception from building the reader or parsing the stream
                // is reported as "Cannot load ULF license".
                var ulfLicenseXmlReader =
                    new UlfXmlReader(new UlfLicenseXmlSchemaValidator(certificateStore?.UlfLicensePublicCertificate));
                var xml = ulfLicenseXmlReader.Read(ulfStream);
                return Result.Ok(xml);
            }
            catch (Exception ex)
            {
                return Result.Fail<UlfLicenseXml>($"Cannot load ULF license: {ex.Message}");
            }
        }

        public static async Task<Result<UlfLicenseXml>> ReadUlfLicenseXml(
            string ulfPath,
            ILicensePublicKeyCertificateStore certificateStore
        )
        {
            try
            {
                // Errors from opening the file get the path in their message, while parse errors
                // come back from the stream overload with its own message. The stream is disposed
                // once that call returns.
                await using var ulfStream = File.OpenRead(ulfPath);
                return ReadUlfLicenseXml(ulfStream, certificateStore);
            }
            catch (Exception ex)
            {
                return Result.Fail<UlfLicenseXml>($"Unable to open license file ({ulfPath}): {ex.Message}");
            }
        }

        public static Result<UlfLicense> ReadUlfLicense(
            Stream ulfStream,
            ILicensePublicKeyCertificateStore certificateStore
        )
        {
            // Reuses the XML reader and wraps the parsed document in a UlfLicense. A failed parse
            // passes its error through unchanged.
            var ulfLicenseXmlResult = ReadUlfLicenseXml(ulfStream, certificateStore);
            if (!ulfLicenseXmlResult.Success)
            {
                return Result.Fail<UlfLicense>(ulfLicenseXmlResult.Error);
            }

            return Result.Ok(new UlfLicense(ulfLicenseXmlResult.Value));
        }

        public static async Task<Result<UlfLicense>> ReadUlfLicense(
            string ulfPath,
            ILicensePublicKeyCertificateStore certificateStore
        )
        {
            try
            {
                // Same pattern as the XML file overload: open failures report the path, and parse
                // failures come from the stream overload.
                await using var ulfStream = File.OpenRead(ulfPath);
                return ReadUlfLicense(ulfStream, certificateStore);
            }
            catch (Exception ex)
            {
                return Result.Fail<UlfLicense>($"Unable to open license file ({ulfPath}): {ex.Message}");
            }
        }
    }
}
