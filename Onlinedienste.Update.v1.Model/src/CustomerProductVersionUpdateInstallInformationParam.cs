/*
 * Request contract for CustomerProductVersionUpdateInstallInformation that carries credentials,
 * product identifier, version and licence data, plus two optional timestamps for install begin and
 * install success, declared as nullable DateTime so either can be absent.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjekt bei der Schnittstellenmethode: CustomerProductVersionUpdateInstallInformation</summary>
    [DataContract]
    public class CustomerProductVersionUpdateInstallInformationParam : ClientAuthenticationParam
    {
        /// <summary>
        /// Leaves both timestamps null, which is the only way to build an instance that omits them.
        /// </summary>
        public CustomerProductVersionUpdateInstallInformationParam()
        { 
        }
        /// <summary> ProductGuid</summary>
        [DataMember]
        public string ProductGuid { get; set; }

        /// <summary> ProductVersion</summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary> LizenzData</summary>
        [DataMember]
        public string LizenzData { get; set; }

        /// <summary> InstallBegin</summary>
        [DataMember]
        public Nullable<DateTime> InstallBegin { get; set; }

        /// <summary> InstallSuccess</summary>
        [DataMember]
        public Nullable<DateTime> InstallSuccess { get; set; }

        /// <summary>
        /// The DateTime parameters are not nullable, so this constructor always sets both
        /// timestamps; to send one or neither, use the parameterless constructor and assign
        /// properties.
        /// </summary>
        public CustomerProductVersionUpdateInstallInformationParam(string productGuid, string productVersion, string lizenzData, DateTime installBegin, DateTime installSuccess, string userName, string password)
            : base(userName, password)
        {
            this.ProductGuid = productGuid;
            this.ProductVersion = productVersion;
            this.LizenzData = lizenzData;
            this.InstallBegin = installBegin;
            this.InstallSuccess = installSuccess;
        }
    }
}
