/*
 * Sets PreAuthenticate on every request the shared client creates, so requests may send
 * authentication without first being challenged.
 */
using System;
using System.Net;

namespace Onlinedienste.Update.v1.Client
{
	public partial class Client
	{
		protected class PreAuthenticateClient : WebClient
		{
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest webRequest = base.GetWebRequest(address);
				webRequest.PreAuthenticate = true;
				return webRequest;
			}
		}
	}
}
