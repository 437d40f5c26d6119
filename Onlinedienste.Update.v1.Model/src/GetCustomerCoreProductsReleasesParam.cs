/*
 * Request contract for GetCustomerCoreProductsReleases that adds licence data to the inherited
 * credentials.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetCustomerCoreProductsReleases</summary>
    [DataContract]
    public class GetCustomerCoreProductsReleasesParam : ClientAuthenticationParam
    {
        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        public GetCustomerCoreProductsReleasesParam()
        { 
        }
                
        /// <summary>
        /// The base constructor sets the credentials before the licence data is stored, unchecked,
        /// so null passes through.
        /// </summary>
        public GetCustomerCoreProductsReleasesParam(string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.LizenzData = lizenzData;
	    }
    }
}
