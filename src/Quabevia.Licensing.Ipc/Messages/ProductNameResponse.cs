/*
 * Reply to a product name request; it adds nothing to Response besides its type name.
 */
namespace Quabevia.Licensing.Ipc.Messages
{
    public class ProductNameResponse : Response
    {
        public new const string ResponseMessageType = nameof(ProductNameResponse);
        public ProductNameResponse() : base(ResponseMessageType)
        {
            
        }
    }
}
