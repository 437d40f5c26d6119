/*
 * Result contracts for the update methods: a GetUpdateResult holds one offered version, an
 * optional upload timestamp and a download address, and GetUpdateResultCollection, a BindingList
 * of them, carries several entries.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjektobjekt bei der Schnittstellenmethode: GetAutomatedUpdate, GetManualUpdate, GetManualUpdateWithChildProducts</summary>
    [DataContract]
    public class GetUpdateResult
    {
        /// <summary> UpdateProductVersion</summary>
        [DataMember]
        public string UpdateProductVersion { get; set; }

        /// <summary> Uploaded</summary>
        [DataMember]
        public Nullable<DateTime> Uploaded { get; set; }

        /// <summary> DownloadAddress</summary>
        [DataMember]
        public string DownloadAddress { get; set; }

        public GetUpdateResult()
        {
        }

        /// <summary>
        /// Uploaded is nullable here, unlike the install-information constructor's DateTime
        /// parameters, so a caller can pass null when no upload time is known; all three values are
        /// stored unchecked.
        /// </summary>
        public GetUpdateResult(string updateProductVersion, Nullable<DateTime> uploaded, string downloadAddress)
        {
            this.UpdateProductVersion = updateProductVersion;
            this.Uploaded = uploaded;
            this.DownloadAddress = downloadAddress;
        }
    }
    /// <summary> Schnittstellenobjektobjekt bei der Schnittstellenmethode: GetAutomatedUpdate, GetManualUpdate, GetManualUpdateWithChildProducts</summary>
    [DataContract]
    public class GetUpdateResultCollection : BindingList<GetUpdateResult>
    {
    }
}
