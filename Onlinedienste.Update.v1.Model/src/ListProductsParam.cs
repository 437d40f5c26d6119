/*
 * Request contract for ListProducts that adds no members and sends only the inherited credentials.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: ListProducts</summary>
    [DataContract]
    public class ListProductsParam :ClientAuthenticationParam
    {
        public ListProductsParam() 
        { 
        }
                
        /// <summary>
        /// Only passes the credentials on to the base constructor.
        /// </summary>
        public ListProductsParam(string userName, string password)
            : base(userName, password)
	    {
            
	    }
    }
}
