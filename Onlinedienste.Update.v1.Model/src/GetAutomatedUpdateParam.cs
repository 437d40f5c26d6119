/*
 * Request contract for GetAutomatedUpdate that carries the product identifier, the version
 * currently installed and licence data, together with the inherited credentials.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: GetAutomatedUpdate</summary>
    [DataContract]
    public class GetAutomatedUpdateParam : ClientAuthenticationParam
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

        public GetAutomatedUpdateParam ()
        {   

        }

        /// <summary>
        /// The version argument is the one the caller has now, stored as CurrentProductVersion; the
        /// base constructor sets the credentials first.
        /// </summary>
        public GetAutomatedUpdateParam(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
            : base(userName, password)
	    {
            this.ProductGuid = productGuid;
            this.CurrentProductVersion = currentProductVersion;
            this.LizenzData = lizenzData;
	    }
    }
}
