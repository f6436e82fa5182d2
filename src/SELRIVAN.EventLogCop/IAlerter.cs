/*
 * Contract for alerters: AlerterCollection uses Id to remove them and Process to pass on each
 * collected entry.
 */
using System.Collections; 
using System.Diagnostics; 

namespace SELRIVAN.EventLogCop
{
	public interface IAlerter
	{
		event ErrorEventHandler AlerterError;
		event MailEventHandler Mail;

		int Id 
		{ 
			get; 
		} 

		ArrayList Sources 
		{ 
			get; 
		}

		void InitializeAlerter(); 
		void Process(int source, EventLogEntry entry); 
	}
}
