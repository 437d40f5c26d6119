/*
 * Request contract for CustomerProductVersionInstallSuccess with the same members as the
 * install-begin contract: product identifier, version and licence data on top of the inherited
 * credentials.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: CustomerProductVersionInstallSuccess</summary>
    [DataContract]
    public class CustomerProductVersionInstallSuccessParam : ClientAuthenticationParam
    {
        /// <summary> ProductGuid</summary>
        [DataMember]
        public string ProductGuid { get; set; }

        /// <summary> ProductVersion</summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        public CustomerProductVersionInstallSuccessParam()
        { 
        }
                
        /// <summary>
        /// The base constructor assigns the credentials before the product fields are set; values
        /// are stored unchecked, so null or empty arguments pass through.
        /// </summary>
        public CustomerProductVersionInstallSuccessParam(string productGuid, string productVersion, string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.ProductGuid = productGuid;
            this.ProductVersion = productVersion;
            this.LizenzData = lizenzData;
	    }
    }
}
