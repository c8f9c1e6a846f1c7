/*
 * Request carrying one string in Value beside the common Message fields, with its class name as
 * type.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ProductNameRequest : Message
    {
        public new const string RequestMessageType = nameof(ProductNameRequest);
        
        public string Value { get; set; }
        public ProductNameRequest() : base(RequestMessageType)
        {
            
        }
    }
}
