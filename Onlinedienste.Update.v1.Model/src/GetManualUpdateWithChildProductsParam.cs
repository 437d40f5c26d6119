/*
 * Request contract for GetManualUpdateWithChildProducts that carries product identifier, installed
 * version and licence data with the inherited credentials; its members match the manual-update
 * contract, and only the class name differs.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{ 
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetManualUpdateWithChildProducts</summary>
    [DataContract]
    public class GetManualUpdateWithChildProductsParam : ClientAuthenticationParam
    {
        /// <summary> ProductGuid</summary>
        [DataMember]
        public string ProductGuid { get; set; }

        /// <summary> CurrentProductVersion </summary>
        [DataMember]
        public string CurrentProductVersion { get; set; }

        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        public GetManualUpdateWithChildProductsParam()
        { 
        }
                
        /// <summary>
        /// The base constructor sets the credentials before the three product fields are assigned;
        /// none is validated, so nulls are kept.
        /// </summary>
        public GetManualUpdateWithChildProductsParam(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.ProductGuid = productGuid;
            this.CurrentProductVersion = currentProductVersion;
            this.LizenzData = lizenzData;
	    }
    }
}
