/*
 * Request contract for GetCustomerProductsReleases that has the same shape as the core-products
 * variant: licence data plus the inherited credentials.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetCustomerProductsReleases</summary>
    [DataContract]
    public class GetCustomerProductsReleasesParam : ClientAuthenticationParam
    {
        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        public GetCustomerProductsReleasesParam()
        { 
        }
                
        /// <summary>
        /// The base constructor sets the credentials first; the licence data is then stored as
        /// given, so null or empty passes through.
        /// </summary>
        public GetCustomerProductsReleasesParam(string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.LizenzData = lizenzData;
	    }
    }
}
