/*
 * Request contract for CustomerProductVersionInstallBegin that adds product identifier, product
 * version and licence data to the inherited credentials, each marked as a data member.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: CustomerProductVersionInstallBegin</summary>
    [DataContract]
    public class CustomerProductVersionInstallBeginParam : ClientAuthenticationParam
    {
        /// <summary> ProductGuid</summary>
        [DataMember]
        public string ProductGuid { get; set; }

        /// <summary> ProductVersion </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        public CustomerProductVersionInstallBeginParam()
        { 
        }
                
        /// <summary>
        /// The base constructor sets the credentials before the three product fields are assigned;
        /// no argument is checked, so null or empty strings are stored unchanged.
        /// </summary>
        public CustomerProductVersionInstallBeginParam(string productGuid, string productVersion, string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.ProductGuid = productGuid;
            this.ProductVersion = productVersion;
            this.LizenzData = lizenzData;
	    }
    }
}
