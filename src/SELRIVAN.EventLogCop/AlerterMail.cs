/*
 * Checks event log entries against one alerter's stored filters and raises a Mail event when an
 * entry matches. InitializeAlerter loads the settings and watched source IDs from the database and
 * must succeed first, because Process ignores entries while the alerter is not initialized.
 * Process raises Mail up to a daily limit and leaves the sending to subscribers. Failures in
 * either method are reported through AlerterError and are not thrown.
 */
using System;
using System.Collections;
using System.Diagnostics; 
using System.Data; 
using System.Data.SqlClient; 
using System.Runtime.CompilerServices;
using System.Web.Mail; 

namespace SELRIVAN.EventLogCop
{
	public class AlerterMail : IAlerter
	{
		public event ErrorEventHandler AlerterError;
		public event MailEventHandler Mail;

		private SqlConnection _dbc;
		private int _id;
		private string _alerterName;		
		private ArrayList _sources;
		private int _eLogType;
		private string _message;
		private string _source;
		private int _eventId;
        private string _userName; 
		private string _mailTo;
		private string _subject;		
		private bool _initialized;
		/// <summary>
		/// Daily mail limit, 5 unless the database supplies one; _count holds the mails raised
		/// since _reset's date.
		/// </summary>
		private int _maxCount;
		private int _count;
		private DateTime _reset;

		public int Id 
		{
			get{return _id;} 
		}

		public string AlerterName 
		{
			get{return _alerterName;} 
		}

		public ArrayList Sources
		{
			get{return _sources;}
		}

		public AlerterMail(int id, string sqlConnectionString)
		{
			_id = id;
			_dbc = new SqlConnection(sqlConnectionString);
			_sources = new ArrayList();
			_reset = System.DateTime.Now;
			_count = 0;
		}

		protected virtual void OnAlerterError(ErrorEventArgs e) 
		{
			if (AlerterError != null) 
			{
				AlerterError(this, e);
			}
		}
		protected virtual void OnMail(MailEventArgs e) 
		{
			if (Mail != null) 
			{
				Mail(this, e);
			}
		}
		public virtual void InitializeAlerter()
		{
			try
			{
				//Initialize alerter
				_initialized = false;
				// Every setting is cleared first, so a failed reload leaves the alerter disabled
				// with no stale filters; -1 and null mean that filter is off.
				_sources = new ArrayList();
				_eLogType = -1;
				_message = null;
				_source = null;
				_eventId = -1;
				_mailTo = null;
				_subject = null;
                _userName = null; 
				_maxCount = 5;

				//Open DB connection
				if(_dbc.State != ConnectionState.Open)
				{
					_dbc.Open();
				}

				//Initialize DB command
				SqlCommand cmdGet = new SqlCommand("sp00_getAlerterMail", _dbc);
				cmdGet.CommandType = CommandType.StoredProcedure;

				//Set up Parameters
				cmdGet.Parameters.Add("@ID", _id);

				//Execute these results
				SqlDataReader myReader = cmdGet.ExecuteReader();
				// The first result set holds the alerter's settings row; Name, Subject and
				// MaxCount are read without a DBNull check, so a null in any of them fails the
				// whole load.
				if(myReader.Read())
				{
					_alerterName = (string)myReader["Name"];
					_eLogType = (myReader["rEventLogEntryType"] == DBNull.Value?-1:Convert.ToInt32(myReader["rEventLogEntryType"]));
					_message = (myReader["Message"] == DBNull.Value?null:(string)myReader["Message"]);
					_source =  (myReader["Source"] == DBNull.Value?null:(string)myReader["Source"]);
					_eventId =  (myReader["EventID"] == DBNull.Value?-1:Convert.ToInt32(myReader["EventId"]));
					_userName = (myReader["userName"] == DBNull.Value?null:(string)myReader["userName"]);
					_mailTo =  (myReader["MailTo"] == DBNull.Value?null:(string)myReader["MailTo"]);
					_subject = (string)myReader["Subject"];
					_maxCount = Convert.ToInt32(myReader["MaxCount"]);
				}
				else
				{
					throw new Exception("Alerter not found.");
				}

				// The second result set lists the source IDs this alerter watches, which Process
				// compares with the collector ID it receives.
				myReader.NextResult(); 
				while(myReader.Read())
				{
					_sources.Add((int)myReader["rSource"]);
				}
				myReader.Close();
				
				//Close DB connection
				_dbc.Close();

				_initialized = true;
			}
			catch(Exception ex)
			{
				_initialized = false;
				// Error ID 10 marks a failed load.
				OnAlerterError(new ErrorEventArgs(10, ex.Message));
			}
			finally
			{
				if(_dbc.State == ConnectionState.Open)
				{
					_dbc.Close();
				}
			}
		}

		/// <summary>
		/// Mails when an entry from a watched source passes every set filter, at most _maxCount per
		/// calendar day. Collectors call it from their own timers, so it runs one call at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Process(int source, EventLogEntry entry)
		{
			// Compares dates only: with _reset at 23:50 on one day, the first call after midnight
			// zeroes the count, while later calls on the same day do not.
			if(_reset.Date < System.DateTime.Now.Date)
			{
				_count = 0;
				_reset = System.DateTime.Now;
			}

			try
			{
				if(_initialized && _sources.Contains(source))
				{
					bool triggerMail = true;

					if(_eLogType > -1 && (int)entry.EntryType != _eLogType)
					{
						triggerMail = false;
					}

					if(_message != null)
					{
						// Substring match: when _message is set, an entry whose text is null or
						// lacks that text is rejected.
						if(entry.Message == null || entry.Message.IndexOf(_message) == -1)
						{
							triggerMail = false;
						}
					}

					if (_source != null && entry.Source != _source)
					{
						triggerMail = false;
					}
				
					if(_eventId > -1 && entry.EventID != _eventId)
					{
						triggerMail = false;
					}

					if (_userName != null && entry.UserName != _userName)
					{
						triggerMail = false;
					}
				

					string body = "";
					body += "Date: " + entry.TimeGenerated.ToString() + "\r\n";
					body += "Type: " + entry.EntryType.ToString() + "\r\n";
					body += "Username: " + entry.UserName + "\r\n";
					body += "Machine: " + entry.MachineName + "\r\n";
					body += "Source: " + entry.Source + "\r\n";
					// Reading Category can throw for some entries; that line is then left out and
					// the alert goes on.
					try
					{
						body += "Category: " + entry.Category + "\r\n";
					}
					catch
					{}
					body += "Eventy ID: " + entry.EventID.ToString() + "\r\n\r\n";
					body += "Message:\r\n" + entry.Message + "\r\n";
						

					// The counter rises only when Mail is raised, so entries that fail the filters
					// never use up the limit; with the default of 5, the sixth match of a day is
					// dropped.
					if( triggerMail && _count < _maxCount ) 
					{
						OnMail(new MailEventArgs(_mailTo, _subject, body));
						_count++;
					}
				}
			}
			catch(Exception ex)
			{
				OnAlerterError(new ErrorEventArgs(11, ex.Message));
			}
		}
	}
}
