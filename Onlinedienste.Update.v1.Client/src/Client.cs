/*
 * Wraps a JSON-over-HTTP update service behind static methods that share one configured web
 * client. The static constructor builds that client, an empty credential cache and a proxy object.
 * Callers set BaseAddress, and optionally ProxyAddress and ProxyCredentials, before calling any
 * endpoint. Each endpoint method sets the JSON content type header, serializes a parameter object,
 * posts it to a path under api/Update/v1/ resolved against the base address, and deserializes the
 * reply into the declared result type. Failures whose innermost cause is a WebException or
 * ArgumentException are rethrown as a WebException naming the base address. Because all state is
 * static, settings and headers apply process-wide to every later call.
 */
using Onlinedienste.Update.v1.Model;
using System;
using System.Net;
using Newtonsoft.Json;

namespace Onlinedienste.Update.v1.Client
{
	public partial class Client
	{
		/// <summary>
		/// Last Uri handed to BaseAddress; the getter returns this field, while requests use the
		/// string copy stored on the web client.
		/// </summary>
		private static Uri baseAddress;

		private static NetworkCredential credential;

		/// <summary>
		/// Assigned as the web client's Credentials in the static constructor, so entries added to
		/// this same cache object apply to the client's requests.
		/// </summary>
		private static CredentialCache credentialCache;

		/// <summary>
		/// Single instance used by every endpoint method; its headers, base address and proxy
		/// setting persist from one call to the next.
		/// </summary>
		private static PreAuthenticateClient client;

		/// <summary>
		/// Created once and reused; ProxyAddress and ProxyCredentials edit its Address and
		/// Credentials in place rather than replacing it.
		/// </summary>
		private static WebProxy proxy;

		public static Uri BaseAddress
		{
			get
			{
				return Client.baseAddress;
			}
			// The value must be non-null, since AbsoluteUri is read from it; the web client keeps
			// that absolute string and resolves each relative endpoint path against it.
			set
			{
				Client.baseAddress = value;
				Client.client.BaseAddress = Client.baseAddress.AbsoluteUri;
			}
		}

		public static NetworkCredential Credentials
		{
			set
			{
				Client.credential = value;
			}
		}

		public static Uri ProxyAddress
		{
			get
			{
				return Client.proxy.Address;
			}
			// A non-null address attaches the shared proxy to the client, and null detaches it so
			// later requests go without a proxy. Until this setter runs, the client keeps its
			// default proxy setting.
			set
			{
				Client.proxy.Address = value;
				Client.client.Proxy = ((value != null) ? Client.proxy : null);
			}
		}

		public static NetworkCredential ProxyCredentials
		{
			// Stored on the shared proxy object, so it takes effect whether set before or after
			// ProxyAddress, but only while that proxy is attached to the client.
			set
			{
				Client.proxy.Credentials = value;
			}
		}

		/// <summary>
		/// Runs before first use of any static member, so the proxy and client already exist when
		/// the property setters dereference them.
		/// </summary>
		static Client()
		{
			Client.proxy = new WebProxy();
			Client.credentialCache = new CredentialCache();
			Client.client = new Client.PreAuthenticateClient();
			Client.client.Credentials = Client.credentialCache;
		}

		/// <summary>
		/// Posts the user name and password to the ListProducts path and returns the deserialized
		/// product list. The endpoint methods below repeat this same sequence with a different
		/// path, parameter type and result type.
		/// </summary>
		public static ListProductResultCollection ListProducts(string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			// Reasserted on every call because the header collection belongs to the shared client
			// rather than to this request.
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			// Relative path, which UploadString combines with the client's BaseAddress to form the
			// request URL.
			string address = "api/Update/v1/ListProducts";
			ListProductsParam listProductsParam = new ListProductsParam(userName, password);
			string value;
			try
			{
                // UploadString sends the serialized object as the body of a POST and blocks until
                // the response body has been read as a string.
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(listProductsParam));
                // A malformed body raises a Json.NET exception, which the handler below rethrows
                // unchanged because it is neither a WebException nor an ArgumentException.
                return (ListProductResultCollection)JsonConvert.DeserializeObject(value, typeof(ListProductResultCollection));
			}
			catch (Exception baseException)
			{
				// GetBaseException follows InnerException to the innermost exception, so the type
				// test below checks the root cause rather than the outer wrapper.
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					// The original exception, not the root cause, becomes the inner exception, so
					// callers keep the whole chain; the message appends the client's base address
					// string.
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Sends product, current version and licence data with the credentials and returns a
		/// single update result, using the same request and error handling as ListProducts.
		/// </summary>
		public static GetUpdateResult GetAutomatedUpdate(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetAutomatedUpdate";
			GetAutomatedUpdateParam getAutomatedUpdateParam = new GetAutomatedUpdateParam(productGuid, currentProductVersion, lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getAutomatedUpdateParam));
                return (GetUpdateResult)JsonConvert.DeserializeObject(value, typeof(GetUpdateResult));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Same inputs and result type as GetAutomatedUpdate, but posted to the GetManualUpdate
		/// path with its own parameter type.
		/// </summary>
		public static GetUpdateResult GetManualUpdate(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetManualUpdate";
			GetManualUpdateParam getManualUpdateParam = new GetManualUpdateParam(productGuid, currentProductVersion, lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getManualUpdateParam));
                return (GetUpdateResult)JsonConvert.DeserializeObject(value, typeof(GetUpdateResult));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Takes the same inputs as GetManualUpdate but reads the reply as a collection of results.
		/// </summary>
		public static GetUpdateResultCollection GetManualUpdateWithChildProducts(string productGuid, string currentProductVersion, string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetManualUpdateWithChildProducts";
			GetManualUpdateWithChildProductsParam getManualUpdateWithChildProductsParam = new GetManualUpdateWithChildProductsParam(productGuid, currentProductVersion, lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getManualUpdateWithChildProductsParam));
                return (GetUpdateResultCollection)JsonConvert.DeserializeObject(value, typeof(GetUpdateResultCollection));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Needs only credentials; the reply is read as a result collection.
		/// </summary>
		public static GetUpdateResultCollection GetCoreProductsReleases(string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetCoreProductsReleases";
			GetCoreProductsReleasesParam getCoreProductsReleasesParam = new GetCoreProductsReleasesParam(userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getCoreProductsReleasesParam));
                return (GetUpdateResultCollection)JsonConvert.DeserializeObject(value, typeof(GetUpdateResultCollection));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Same shape as GetCoreProductsReleases, posting to the GetProductsReleases path with its
		/// own parameter type.
		/// </summary>
		public static GetUpdateResultCollection GetProductsReleases(string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetProductsReleases";
			GetProductsReleasesParam getProductsReleasesParam = new GetProductsReleasesParam(userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getProductsReleasesParam));
                return (GetUpdateResultCollection)JsonConvert.DeserializeObject(value, typeof(GetUpdateResultCollection));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Adds licence data to the credentials and reads a result collection back.
		/// </summary>
		public static GetUpdateResultCollection GetCustomerCoreProductsReleases(string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetCustomerCoreProductsReleases";
			GetCustomerCoreProductsReleasesParam getCustomerCoreProductsReleasesParam = new GetCustomerCoreProductsReleasesParam(lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getCustomerCoreProductsReleasesParam));
                return (GetUpdateResultCollection)JsonConvert.DeserializeObject(value, typeof(GetUpdateResultCollection));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Same inputs and result type as GetCustomerCoreProductsReleases, with a different path
		/// and parameter type.
		/// </summary>
		public static GetUpdateResultCollection GetCustomerProductsReleases(string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/GetCustomerProductsReleases";
			GetCustomerProductsReleasesParam getCustomerProductsReleasesParam = new GetCustomerProductsReleasesParam(lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(getCustomerProductsReleasesParam));
                return (GetUpdateResultCollection)JsonConvert.DeserializeObject(value, typeof(GetUpdateResultCollection));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Reports the start of an installation for a product version and returns the boolean the
		/// service replies with.
		/// </summary>
		public static bool CustomerProductVersionInstallBegin(string productGuid, string productVersion, string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/CustomerProductVersionInstallBegin";
			CustomerProductVersionInstallBeginParam customerProductVersionInstallBeginParam = new CustomerProductVersionInstallBeginParam(productGuid, productVersion, lizenzData, userName, password);
			string value;
			try
			{
                value = Client.client.UploadString(address, JsonConvert.SerializeObject(customerProductVersionInstallBeginParam));
                // The response body is parsed as a JSON boolean such as true or false.
                return (bool)JsonConvert.DeserializeObject(value, typeof(bool));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// Same request shape as CustomerProductVersionInstallBegin, posted to the InstallSuccess
		/// path; returns the parsed boolean.
		/// </summary>
		public static bool CustomerProductVersionInstallSuccess(string productGuid, string productVersion, string lizenzData, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/CustomerProductVersionInstallSuccess";
			CustomerProductVersionInstallSuccessParam customerProductVersionInstallSuccessParam = new CustomerProductVersionInstallSuccessParam(productGuid, productVersion, lizenzData, userName, password);
			string value;
			try
			{
				value = Client.client.UploadString(address, JsonConvert.SerializeObject(customerProductVersionInstallSuccessParam));
                return (bool)JsonConvert.DeserializeObject(value, typeof(bool));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		/// <summary>
		/// The only endpoint carrying timestamps: installBegin and installSuccess are serialized by
		/// Json.NET along with the other fields, and the reply is parsed as a boolean.
		/// </summary>
		public static bool CustomerProductVersionUpdateInstallInformation(string productGuid, string productVersion, string lizenzData, DateTime installBegin, DateTime installSuccess, string userName, string password)
		{
			if (Client.client.BaseAddress == null)
			{
				throw new ArgumentNullException("client.BaseAdress", "Parameter ist keine valide URL");
			}
			Client.client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
			string address = "api/Update/v1/CustomerProductVersionUpdateInstallInformation";
			CustomerProductVersionUpdateInstallInformationParam customerProductVersionUpdateInstallInformationParam = new CustomerProductVersionUpdateInstallInformationParam(productGuid, productVersion, lizenzData, installBegin, installSuccess, userName, password);
			string value;
			try
			{
				value = Client.client.UploadString(address, JsonConvert.SerializeObject(customerProductVersionUpdateInstallInformationParam));
                return (bool)JsonConvert.DeserializeObject(value, typeof(bool));
			}
			catch (Exception baseException)
			{
				Exception ex = baseException.GetBaseException();
				if (ex is WebException || ex is ArgumentException)
				{
					throw new WebException("Verbindungsfehler mit " + Client.client.BaseAddress, baseException);
				}
				throw baseException;
			}
		}

		private enum AuthenticationType
		{
			None = 0,
			Basic = 1,
			Digest = 2
		}
	}
}
