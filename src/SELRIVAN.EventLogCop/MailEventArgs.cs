/*
 * Read-only recipient, subject and body of a mail request, passed from collectors and alerters to
 * the handlers of their Mail events.
 */
using System;

namespace SELRIVAN.EventLogCop
{
	public class MailEventArgs: System.EventArgs
	{
		private string _to; 
		private string _subject;
		private string _body;

		public string To  
		{
			get 
			{ 
				return _to;
			}
		} 	

		public string Subject  
		{
			get 
			{ 
				return _subject;
			}
		} 	
		public string Body  
		{
			get 
			{ 
				return _body;
			}
		} 	

		public MailEventArgs(string to, string subject, string body) 
		{	
			_to = to;
			_subject = subject;
			_body = body;
		}
	}
}
