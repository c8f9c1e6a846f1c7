/*
 * Reads eight system properties once, in the constructor, and serves them as strings from a
 * private dictionary keyed by the constants below. Later changes on the machine aren't seen by an
 * existing instance.
 */
using System;
using System.Collections.Generic;

namespace Quabevia.Licensing.EntitlementContext.SystemInfo
{
    using SystemInfo = Quabevia.Licensing.Platform.SystemInfo;

    public class SystemInformationContextProvider : IContextProvider
    {
        public Guid ContextId { get; } = Guid.NewGuid();
        public const string DeviceNameKey = "DeviceName";
        public const string DeviceModelKey = "DeviceModel";
        public const string PhysicalMemoryMBKey = "PhysicalMemoryMB";
        public const string SystemLanguageISOKey = "SystemLanguageISO";
        public const string ProcessorCountKey = "ProcessorCount";
        public const string ProcessorTypeKey = "ProcessorType";
        public const string OperatingSystemKey = "OperatingSystem";
        public const string OperatingSystemNumericKey = "OperatingSystemNumeric";

        private IDictionary<string, string> Entries { get; }

        public SystemInformationContextProvider()
        {
            // Numeric properties are converted with ToString, so callers get text and must parse
            // it back. A null string property is stored as a null value under its key.
            Entries = new Dictionary<string, string>
            {
                [DeviceNameKey] = SystemInfo.SystemInformation.DeviceName,
                [DeviceModelKey] = SystemInfo.SystemInformation.DeviceModel,
                [PhysicalMemoryMBKey] = SystemInfo.SystemInformation.PhysicalMemoryMB.ToString(),
                [SystemLanguageISOKey] = SystemInfo.SystemInformation.SystemLanguageISO,
                [ProcessorCountKey] = SystemInfo.SystemInformation.ProcessorCount.ToString(),
                [ProcessorTypeKey] = SystemInfo.SystemInformation.ProcessorType,
                [OperatingSystemKey] = SystemInfo.SystemInformation.OperatingSystem,
                [OperatingSystemNumericKey] = SystemInfo.SystemInformation.OperatingSystemNumeric.ToString()
            };
        }

        /// <summary>
        /// Returns true for all eight keys, even when the stored value is null, and false for any
        /// other key. Keys always lists the eight.
        /// </summary>
        public bool TryGetValue(string key, out string value) => Entries.TryGetValue(key, out value);
        public IEnumerable<string> Keys => Entries.Keys;
    }
}
