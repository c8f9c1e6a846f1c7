namespace Quabevia.Licensing.EntitlementResolver.License
{
    /// <summary>
    /// The Revocation data contained in the License.xml
    /// </summary>
    public class Revocation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="revocationId">Unique Id for this revocation</param>
        /// <param name="reason">Reason for the revocation</param>
        public Revocation(string revocationId, string reason)
        {
            RevocationId = revocationId;
            Reason = reason;
        }

        /// <summary>
        /// Unique Id for this revocation
        /// </summary>
        public string RevocationId { get; }
        
        /// <summary>
        /// Reason for the revocation
        /// </summary>
        public string Reason { get; }

        
        /// <summary>
        /// Comparison
        /// </summary>
        protected bool Equals(Revocation other)
        {
            // Equality rests on RevocationId alone, compared ordinally and case-sensitively;
            // Reason is ignored, so two revocations with the same id and different reasons are
            // equal.
            return string.Equals(RevocationId, other.RevocationId);
        }

        /// <summary>
        /// Comparison
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a subclass instance never equals a base Revocation.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Revocation) obj);
        }

        /// <summary>
        /// Hash Code for this revocation
        /// </summary>
        public override int GetHashCode()
        {
            return RevocationId == null ? 0 : RevocationId.GetHashCode();
        }

		/// <summary>
		/// The static object.Equals handles nulls, so null == null is true.
		/// </summary>
		public static bool operator==(Revocation left, Revocation right)
		{
			return Equals(left, right);
		}

		public static bool operator!=(Revocation left, Revocation right)
		{
			return !Equals(left, right);
		}
	}
}
