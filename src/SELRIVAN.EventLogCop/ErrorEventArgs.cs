/*
 * Carries a numeric error ID and a message for error events; collectors raise 1 and 2, alerters
 * raise 10 and 11, and the mailer raises 90.
 */
using System;

namespace SELRIVAN.EventLogCop
{
	public class ErrorEventArgs: System.EventArgs
	{
		private int _errorId; 
		private string _errorMessage;

		public string ErrorMessage  
		{
			get 
			{ 
				return _errorMessage;
			}
		} 	

		public int ErrorId  
		{
			get 
			{ 
				return _errorId;
			}
		} 	

		public ErrorEventArgs(int errorId, string errorMessage) 
		{		
			_errorId = errorId; 
			_errorMessage = errorMessage;
		}
	}
}
