/*
 * Base data contract holding the user name and password; the request parameter classes inherit it,
 * so these credentials are serialized together with each request's own data members.
 */
using System.Runtime.Serialization;

namespace Onlinedienste.Update.v1.Model
{
    [DataContract]
    public class ClientAuthenticationParam
    {
        /// <summary> CustomerApiUserName</summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>CustomerApiPassword </summary>
        [DataMember]
        public string Password { get; set; }

        public ClientAuthenticationParam()
        {

        }

        /// <summary>
        /// Stores both values as given, without checks.
        /// </summary>
        public ClientAuthenticationParam(string userName, string password)
        {
            this.UserName = userName;
            this.Password = password;
        }
    }
}
