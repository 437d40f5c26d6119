/*
 * Result contracts for ListProducts: a ListProductResult describes one product by name,
 * identifier, latest release version and base address, plus two nullable flags, NoLicenseCheck and
 * CoreProduct. ListProductResultCollection is a BindingList of these entries, so it raises
 * list-change notifications when items are added or removed.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Onlinedienste.Update.v1.Model
{
    /// <summary> Schnittstellenobjektobjekt bei der Schnittstellenmethode: ListProducts</summary>
    [DataContract]
    public class ListProductResult
    {
        /// <summary> ProductName</summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary> ProductGuid</summary>
        [DataMember]
        public string ProductGuid { get; set; }

        /// <summary> LatestReleaseVersion</summary>
        [DataMember]
        public string LatestReleaseVersion { get; set; }

        /// <summary> NoLicenseCheck</summary>
        [DataMember]
        public Nullable<bool> NoLicenseCheck { get; set; }

        /// <summary> BaseAddress</summary>
        [DataMember]
        public string BaseAddress { get; set; }

        /// <summary> CoreProduct</summary>
        [DataMember]
        public Nullable<bool> CoreProduct { get; set; }

        /// <summary>
        /// Leaves every property null, including both flags, which then reads as neither true nor
        /// false.
        /// </summary>
        public ListProductResult()
        {
        }

        /// <summary>
        /// All six values are stored as given; because both flags stay Nullable&lt;bool&gt;, null
        /// remains distinct from false, so a result can leave NoLicenseCheck or CoreProduct
        /// unstated.
        /// </summary>
        public ListProductResult(string productName, string productGuid, string latestReleaseVersion, Nullable<bool> noLicenseCheck, string baseAddress, Nullable<bool> coreProduct)
        {
            this.ProductName = productName;
            this.ProductGuid = productGuid;
            this.LatestReleaseVersion = latestReleaseVersion;
            this.NoLicenseCheck = noLicenseCheck;
            this.BaseAddress = baseAddress;
            this.CoreProduct = coreProduct;
        }
    }
    /// <summary> Schnittstellenobjektobjekt bei der Schnittstellenmethode: ListProducts</summary>
    [DataContract]
    public class ListProductResultCollection : BindingList<ListProductResult>
    {
    }
}
