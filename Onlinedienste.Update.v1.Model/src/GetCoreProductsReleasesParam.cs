/*
 * Request contract for GetCoreProductsReleases that adds no members, so only the inherited
 * credentials are sent.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetCoreProductsReleases</summary>
    [DataContract]
    public class GetCoreProductsReleasesParam : ClientAuthenticationParam
    {
        public GetCoreProductsReleasesParam()
        { 
        }
                
        /// <summary>
        /// Only passes the credentials on to the base constructor.
        /// </summary>
        public GetCoreProductsReleasesParam(string userName, string password)
            : base(userName, password)
	    {
	    }
    }
}
