using System;
using System.Xml;

namespace Quabevia.Licensing.EntitlementResolver.License
{
	/// <summary>
	/// Represents an entitlement
	/// </summary>
	public class Entitlement
	{
		/// <summary>
		/// Constructs an Entitlement with count set to 1.
		/// </summary>
		/// <param name="identifier">identifer for this entitlement</param>
		public Entitlement(string identifier)
		{
			Identifier = identifier;
			Count = 1;
		}

		/// <summary>
		/// Constructs an entitlement with defined count.
		/// </summary>
		/// <param name="identifier">identifer for this entitlement</param>
		/// <param name="count">count of the entitlement</param>
		/// <param name="customData">Optional extension data</param>
		public Entitlement(string identifier, int count, XmlElement customData = null)
		{
			Identifier = identifier;
			Count = count;
			CustomData = customData;
		}

		/// <summary>
		/// Entitlement identifier
		/// </summary>
		public string Identifier { get; }

		/// <summary>
		/// Optional custom data.
		/// </summary>
		public XmlElement CustomData { get; }

		/// <summary>
		/// Count of the entitlements
		/// </summary>
		public int Count { get; }
        
        /// <summary>
        /// Identity is the identifier (case-insensitive), the custom data's OuterXml
        /// (case-insensitive) and the count; entitlements differing only in count are not equal.
        /// </summary>
        private bool Equals(Entitlement other)
        {
            if (!string.Equals(Identifier, other.Identifier, StringComparison.OrdinalIgnoreCase))
                return false;

            // one or the other has custom data
            if (CustomData == null && other.CustomData != null)
                return false;
            if (CustomData != null && other.CustomData == null)
                return false;

            // check for custom data match
            if (CustomData != null && other.CustomData != null &&
                !CustomData.OuterXml.Equals(other.CustomData.OuterXml, StringComparison.OrdinalIgnoreCase))
                return false;

            if (Count != other.Count)
                return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match is required, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((Entitlement) obj);
        }

        public override int GetHashCode()
        {
            // Case-insensitive, as Equals compares both strings.
            return HashCode.Combine(Identifier == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Identifier),
                CustomData == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(CustomData.OuterXml), Count);
        }

        /// <summary>
        /// Resolves to the static object.Equals, so two nulls compare equal and a single null
        /// compares unequal without recursing into this operator.
        /// </summary>
        public static bool operator==(Entitlement left, Entitlement right)
        {
            return Equals(left, right);
        }

        public static bool operator!=(Entitlement left, Entitlement right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
	        return $"{nameof(Identifier)}: {Identifier}, {nameof(Count)}: {Count}";
        }
	}
}
