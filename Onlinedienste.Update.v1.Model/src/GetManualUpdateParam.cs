/*
 * Request contract for GetManualUpdate that has the same members as the automated-update contract:
 * product identifier, installed version and licence data on top of the credentials.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{ 
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetManualUpdate</summary>
    [DataContract]
    public class GetManualUpdateParam : ClientAuthenticationParam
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

        public GetManualUpdateParam()
        { 
        }
                
        /// <summary>
        /// Stores the installed version as CurrentProductVersion after the base constructor sets
        /// the credentials; no argument is checked.
        /// </summary>
        public GetManualUpdateParam(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.ProductGuid = productGuid;
            this.CurrentProductVersion = currentProductVersion;
            this.LizenzData = lizenzData;
	    }
    }
}
