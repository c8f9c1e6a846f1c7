/*
 * Carries orgId, whose lower-case property name is also the name default serializers emit.
 */
namespace Quabevia.Licensing.Genesis.Models
{
    public class GetSeatsRequest
    {
        public string orgId { get; set; }
    }
}
