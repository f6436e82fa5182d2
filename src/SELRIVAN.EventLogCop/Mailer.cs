/*
 * Sends mail requests through System.Web.Mail with a fixed sender and SMTP server. Send matches
 * MailEventHandler, so it can be attached to Mail events directly; failures are reported as
 * MailError with ID 90 and are not thrown.
 */
using System;
using System.Web.Mail;

namespace SELRIVAN.EventLogCop
{
	public class Mailer
	{
		public event ErrorEventHandler MailError;

		private string _smtpServer;
		private string _from;

		public string SmtpServer  
		{
			set 
			{ 

				_smtpServer = value; 
			}
			get 
			{ 
				return _smtpServer;
			}
		} 

		public string From  
		{
			set 
			{ 
				_from = value; 
			}
			get 
			{ 
				return _from;
			}
		} 


		public Mailer(string smtpServer, string from)
		{
			_smtpServer = smtpServer;
			_from = from;
		}

		protected virtual void OnMailError(ErrorEventArgs e) 
		{
			if (MailError != null) 
			{
				MailError(this, e);
			}
		}
		public void Send(object sender, MailEventArgs e) 
		{			
			try
			{
				// SmtpMail.SmtpServer is static, so every sender in the process shares this
				// setting.
				SmtpMail.SmtpServer = this._smtpServer;
				//email the results:
				MailMessage message = new MailMessage();
				message.From = this._from;
				message.To = e.To;
				// A fixed prefix is put ahead of the supplied subject.
				message.Subject = "EventLogCop: "+e.Subject;
				message.Body = e.Body; 
				message.BodyFormat = MailFormat.Text;
				message.BodyEncoding = System.Text.Encoding.UTF8;
			
				SmtpMail.Send(message);
			}
			catch(Exception ex)
			{
				OnMailError(new ErrorEventArgs(90, ex.Message));
			}
		}
	}
}
