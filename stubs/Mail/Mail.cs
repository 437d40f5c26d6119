// Replacement for the mail library Mail.dll by Limilabs (namespaces Limilabs.Mail, Limilabs.Mail.Headers,
// Limilabs.Client and Limilabs.Client.SMTP), with the members that Admin's ConfigurationDialog calls; it hands on to
// System.Net.Mail. MailBuilder.Create makes the mail; Smtp keeps the server, the security and the login that Connect,
// ConnectSSL and UseBestLogin give, and SendMessage sends through SmtpClient. Unlike the library, System.Net.Mail
// connects at the send and secures the connection with STARTTLS, also after ConnectSSL (it has no implicit TLS).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using Limilabs.Mail;
using Limilabs.Mail.Headers;

namespace Limilabs.Mail.Headers
{
	public class MailBox
	{
		public MailBox(string address)
		{
			Address = address;
		} // ctor

		public string Address { get; }
	} // class MailBox

	/// <summary>Values as System.Net.Mail.MailPriority's.</summary>
	public enum MimePriority
	{
		Normal = 0,
		NonUrgent = 1,
		Urgent = 2
	} // enum MimePriority
}

namespace Limilabs.Mail
{
	public interface IMail
	{
		IList<MailBox> From { get; }
		IList<MailBox> To { get; }
		string Subject { get; }
		string Text { get; }
		MimePriority Priority { get; }
	} // interface IMail

	public class MailBuilder
	{
		private sealed class Mail : IMail
		{
			public IList<MailBox> From { get; set; }
			public IList<MailBox> To { get; set; }
			public string Subject { get; set; }
			public string Text { get; set; }
			public MimePriority Priority { get; set; }
		} // class Mail

		public IMail Create()
		{
			return new Mail { From = new List<MailBox>(From), To = new List<MailBox>(To), Subject = Subject, Text = Text, Priority = Priority };
		} // func Create

		public IList<MailBox> From { get; } = new List<MailBox>();
		public IList<MailBox> To { get; } = new List<MailBox>();
		public string Subject { get; set; }
		public string Text { get; set; }
		public MimePriority Priority { get; set; }
	} // class MailBuilder
}

namespace Limilabs.Client
{
	public class ClientSSLConfiguration
	{
		public SslProtocols EnabledSslProtocols { get; set; } = SslProtocols.Tls12;
	} // class ClientSSLConfiguration
}

namespace Limilabs.Client.SMTP
{
	public enum SendMessageStatus
	{
		Success,
		Failure
	} // enum SendMessageStatus

	public class SendMessageResult
	{
		private readonly string text;

		internal SendMessageResult(SendMessageStatus status, string text)
		{
			Status = status;
			this.text = text;
		} // ctor

		public override string ToString()
		{
			return text;
		} // func ToString

		public SendMessageStatus Status { get; }
	} // class SendMessageResult

	public class Smtp : IDisposable
	{
		private SmtpClient client;

		public void Connect(string host, int port)
		{
			Close();
			client = new SmtpClient(host, port);
		} // proc Connect

		public void ConnectSSL(string host, int port)
		{
			Connect(host, port);
			client.EnableSsl = true;
			ServicePointManager.SecurityProtocol = (SecurityProtocolType)SSLConfiguration.EnabledSslProtocols;
		} // proc ConnectSSL

		/// <summary>A login when a user is given; without one the mail goes unauthenticated.</summary>
		public void UseBestLogin(string user, string password)
		{
			if (!String.IsNullOrEmpty(user))
				client.Credentials = new NetworkCredential(user, password);
		} // proc UseBestLogin

		/// <summary>A recipient that the server refuses gives Failure; any other fault throws.</summary>
		public SendMessageResult SendMessage(IMail mail)
		{
			using (var m = new MailMessage { Subject = mail.Subject, Body = mail.Text, Priority = (MailPriority)mail.Priority })
			{
				m.From = new MailAddress(mail.From[0].Address);
				foreach (var to in mail.To)
					m.To.Add(to.Address);
				try
				{
					client.Send(m);
					return new SendMessageResult(SendMessageStatus.Success, "Success");
				}
				catch (SmtpFailedRecipientException e)
				{
					return new SendMessageResult(SendMessageStatus.Failure, "Failure: " + e.FailedRecipient + ": " + e.Message);
				}
			}
		} // func SendMessage

		public void Close()
		{
			client?.Dispose();
			client = null;
		} // proc Close

		public void Dispose()
		{
			Close();
		} // proc Dispose

		public ClientSSLConfiguration SSLConfiguration { get; } = new ClientSSLConfiguration();
	} // class Smtp
}
