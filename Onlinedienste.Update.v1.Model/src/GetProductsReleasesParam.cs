/*
 * Request contract for GetProductsReleases that has no members of its own and sends only the
 * inherited credentials.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetProductsReleases</summary>
    [DataContract]
    public class GetProductsReleasesParam :ClientAuthenticationParam
    {
        public GetProductsReleasesParam()
        { 
        }
                
        /// <summary>
        /// Only forwards the credentials to the base constructor.
        /// </summary>
        public GetProductsReleasesParam(string userName, string password)
            : base(userName, password)
	    {
	    }
    }
}
