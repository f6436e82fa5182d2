/*
 * Copies new entries from one Windows event log, local or remote, into the database on a timer and
 * passes each stored entry to the shared alerters. InitializeCollector reads the source settings,
 * starts the timer and runs a first collection; the timer then calls Collect at every interval.
 * Collect reads the entries between the last successful run and one minute ago, records whether
 * the log could be reached, and inserts the entries in one transaction. The connection mail and
 * CollectorError are raised once for each streak of failures, and a successful run clears that
 * state.
 */
using System;
using System.Collections; 
using System.Data; 
using System.Data.SqlClient; 
using System.Diagnostics; 
using System.Runtime.CompilerServices;
using System.Timers;

namespace SELRIVAN.EventLogCop
{
	///<summary>
	///  Retrieves and saves eventlogs on a scheduled interval. THis class uses a timer to elapse
    ///  and call collect on an interval. 
	///</summary>
	public class Collector
	{
		public event ErrorEventHandler CollectorError;
		public event MailEventHandler Mail;
		public event EventHandler InitializeError;

		private int _id;
		private string _networkName; 
		private string _log; 
		private Timer _interval;			
		/// <summary>
		/// Inclusive lower bound of the next window; it starts at construction time, so entries
		/// written before the collector was constructed are not imported.
		/// </summary>
		private DateTime _lastRun;
		private SqlConnection _dbc;
		private string _mailTo;
		private string _subject;
		/// <summary>
		/// True after a failed collection; it suppresses repeat mails and errors until a run
		/// commits.
		/// </summary>
		private bool _processError; 
		private string _userName;
		private string _password;
		private	bool _initialized;		
		private AlerterCollection _alerters;

		#region Instance properties
		public int Id 
		{
			get{return _id;} 
		}

		public string NetworkName 
		{
			get{return _networkName;} 
		}

		public string Log 
		{
			get{return _log;} 
		}

		public Timer Interval 
		{
			get{return _interval;} 
		}

		public DateTime LastRun 
		{
			get{return _lastRun;} 
		}
		#endregion

		#region Constructors
		public Collector(int id, string sqlConnectionString, AlerterCollection alerters)
		{
			_id = id; 
			_dbc = new SqlConnection(sqlConnectionString);
			// The collector stays inactive until InitializeCollector is called, because
			// _initialized starts false.
			_lastRun = DateTime.Now;
			_alerters = alerters; 
		}
		#endregion

		#region Events
		protected virtual void OnCollectorError(ErrorEventArgs e) 
		{
			if (CollectorError != null) 
			{
				CollectorError(this, e);
			}
		}
		protected virtual void OnMail(MailEventArgs e) 
		{
			if (Mail != null) 
			{
				Mail(this, e);
			}
		}
		protected virtual void OnInitializeError(EventArgs e)
		{
			if (InitializeError != null) 
			{
				InitializeError(this, e);
			}
		}
		#endregion

		#region Method that actually perform the work
		public virtual void InitializeCollector()
		{
			try
			{
				//Initialize collector
				_initialized = false;
				// Settings are cleared and any old timer is stopped first, so calling this again
				// reloads the source, and a failed reload leaves the collector idle.
				_networkName = null;
				_log = null;
				_mailTo = null;
				_subject = null;
				_userName = null;
				_password = null;
				if(_interval != null)
				{
					_interval.Stop();
				}
				_interval = null;
				_processError = false;

				//Open DB connection
				if(_dbc.State != ConnectionState.Open)
				{
					_dbc.Open();
				}
								
				//Initialize DB command
				SqlCommand cmdGet = new SqlCommand("sp00_getSource", _dbc);
				cmdGet.CommandType = CommandType.StoredProcedure;

				//Set up Parameters
				cmdGet.Parameters.Add("@ID", _id);
				cmdGet.Parameters.Add("@NetworkName", SqlDbType.VarChar, 255).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@Log", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@Interval", SqlDbType.Int).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@UserName", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@Password", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@MailTo", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output; 
				cmdGet.Parameters.Add("@Subject", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output; 
			
				//Execute SP and close connection
				cmdGet.Parameters.Add("@Records", SqlDbType.Int).Direction = ParameterDirection.Output; 
				// @Records must then report exactly one matching source; 0 or more than 1 fails
				// initialization.
				cmdGet.ExecuteNonQuery();
				_dbc.Close();

				//Throw exception if source not found
				if((int)cmdGet.Parameters["@Records"].Value != 1)
				{
					throw new Exception("Source not found.");
				}

				//Set class properties
				_networkName = (string)cmdGet.Parameters["@NetworkName"].Value;
				_log = (string)cmdGet.Parameters["@Log"].Value;
				_mailTo = (string)cmdGet.Parameters["@MailTo"].Value;
				_subject = (string)cmdGet.Parameters["@Subject"].Value;
				_userName = (string)cmdGet.Parameters["@UserName"].Value;
				_password = (string)cmdGet.Parameters["@Password"].Value;

				// The stored interval is in minutes and Timer takes milliseconds, so 5 becomes
				// 300000.
				double interval = Convert.ToDouble(cmdGet.Parameters["@Interval"].Value)*60000;
				_interval = new Timer(interval);
				// The timer is running before the first Collect below; Elapsed reaches Collect
				// through the (sender, e) overload.
				_interval.Elapsed += new ElapsedEventHandler(Collect);
				_interval.Enabled = true;
				
				_initialized = true;

				//Perform first collect before timer elapses
				Collect();
			}
			catch(Exception ex)
			{
				_initialized = false;
				// Error ID 1 is followed by InitializeError, which carries no details.
				OnCollectorError(new ErrorEventArgs(1, ex.Message));
				OnInitializeError(new EventArgs());
			}
			finally
			{
				if(_dbc.State == ConnectionState.Open)
				{
					_dbc.Close();
				}
			}
		}

		///<summary>
		///  An overload of Collect, that annoyingly has the ElapsedEventHandler (sender, event) 
        ///  signature.
		///</summary>
        public virtual void Collect(object sender, ElapsedEventArgs e)
		{
			Collect();
		}

        ///<summary>
        ///  This method performs the work of the collector. Runs one at a time, so a timer
        ///  callback that comes during a run waits for it and then reads only what is newer.
        ///</summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual void Collect()
		{
			if(_initialized)
			{
				//Initialize collector
				ArrayList newRecords = new ArrayList();
				//collect only entries older than one minute
				DateTime newLastRun = System.DateTime.Now.AddMinutes(-1);  
				EventLog elog; 
				
				try
				{
					try
					{
						//Open Event log
						elog = new EventLog(this._log, this._networkName);

						//Collect records in the selected range
						foreach(EventLogEntry entry in elog.Entries)
						{
							// Half-open window: with _lastRun at 10:00 and a run at 10:06, entries
							// from 10:00:00 up to but not including 10:05:00 are taken, and the
							// next window starts at 10:05, so successive successful runs neither
							// skip nor repeat an entry.
							if(entry.TimeGenerated >= _lastRun && entry.TimeGenerated < newLastRun)
							{
								newRecords.Add(entry);
							}
						}
						elog.Close();

						//Open DB connection
						if(_dbc.State != ConnectionState.Open)
						{
							_dbc.Open();
						}                                              
						// Reaching the log marks the source accessible and clears its last error
						// before any insert.
						SqlCommand cmdSetAccess = new SqlCommand("sp00_setSourceAccessible", _dbc);
						cmdSetAccess.CommandType = CommandType.StoredProcedure;
					
						//Set up Parameters
						cmdSetAccess.Parameters.Add("@ID", _id);
						cmdSetAccess.Parameters.Add("@Accessible", true);
						cmdSetAccess.Parameters.Add("@LastError", "");
			
						//Execute SP and close connection
						cmdSetAccess.ExecuteNonQuery();
						_dbc.Close(); 
					}
					catch(Exception ex)
					{
						string body = "Can't connect to event log " + _log + 
							" on host " + _networkName + 
                            ". The error is " + ex.Message + "."; 

						// Only the first failure in a streak sends the connection mail, and only
						// when the collector has an address.
						if(!_processError)
						{
							if( _mailTo != null && _mailTo.Length > 0)
							{
								OnMail(new MailEventArgs(_mailTo, _subject, body));
							}
						}

						//Open DB connection
						if(_dbc.State != ConnectionState.Open)
						{
							_dbc.Open();
						}                                              
						// The failure is recorded on the source with its message, then rethrown so
						// that the outer handler reports it.
						SqlCommand cmdSetAccess = new SqlCommand("sp00_setSourceAccessible", _dbc);
						cmdSetAccess.CommandType = CommandType.StoredProcedure;
					
						//Set up Parameters
						cmdSetAccess.Parameters.Add("@ID", _id);
						cmdSetAccess.Parameters.Add("@Accessible", false);
						cmdSetAccess.Parameters.Add("@LastError", ex.Message);
			
						//Execute SP and close connection
						cmdSetAccess.ExecuteNonQuery();
						_dbc.Close(); 
				
						throw ex;
					}

					//Add records to DB
					if(_dbc.State != ConnectionState.Open)
					{
						_dbc.Open();
					}
					
					// All inserts for this window commit or roll back together.
					SqlTransaction tran = _dbc.BeginTransaction(System.Data.IsolationLevel.Serializable);						
					try
					{
						// One command is reused for every entry: the parameters are declared once,
						// their values are replaced for each entry, and @rSource is fixed to this
						// collector's ID.
						SqlCommand cmdSet = new SqlCommand("sp00_setEventLogEntry", _dbc, tran);
						cmdSet.CommandType = CommandType.StoredProcedure;

						//Set up Parameters
						cmdSet.Parameters.Add("@TimeGenerated", SqlDbType.DateTime);
						cmdSet.Parameters.Add("@rSource", SqlDbType.Int);
						cmdSet.Parameters.Add("@Category", SqlDbType.NVarChar);
						cmdSet.Parameters.Add("@CategoryNumber", SqlDbType.Int);
						cmdSet.Parameters.Add("@rEventLogEntryType", SqlDbType.TinyInt);
						cmdSet.Parameters.Add("@EventId", SqlDbType.Int);
						cmdSet.Parameters.Add("@MachineName", SqlDbType.VarChar);
						cmdSet.Parameters.Add("@Message", SqlDbType.NVarChar);
						cmdSet.Parameters.Add("@Source", SqlDbType.NVarChar);
						cmdSet.Parameters.Add("@UserName", SqlDbType.NVarChar);			
				
						//Execute SP (Insert)
						cmdSet.Parameters["@rSource"].Value = _id;
						foreach(EventLogEntry entry in newRecords)
						{
							cmdSet.Parameters["@TimeGenerated"].Value = entry.TimeGenerated;
							try
							{
								cmdSet.Parameters["@Category"].Value = (entry.Category==null?"":entry.Category);
							}
							catch
							{ //some entry categories not returned, so swallow the exception 
								cmdSet.Parameters["@Category"].Value = "";
							}							
							cmdSet.Parameters["@CategoryNumber"].Value = entry.CategoryNumber;
							cmdSet.Parameters["@rEventLogEntryType"].Value = (int)entry.EntryType;
							cmdSet.Parameters["@EventId"].Value = entry.EventID;
							// Null strings are stored as empty strings.
							cmdSet.Parameters["@MachineName"].Value = (entry.MachineName==null?"":entry.MachineName);
							cmdSet.Parameters["@Message"].Value = (entry.Message==null?"":entry.Message);
							cmdSet.Parameters["@Source"].Value = (entry.Source==null?"":entry.Source);
							cmdSet.Parameters["@UserName"].Value = (entry.UserName==null?"":entry.UserName);
							cmdSet.ExecuteNonQuery();

							// Alerters see each entry right after its insert and before commit; if
							// a later insert fails, the rows roll back but mails already raised
							// remain, and the same window is read again on the next run.
							_alerters.Process(_id, entry);
						}						
						tran.Commit(); 
						_dbc.Close();

						// The window advances only after commit, so a failed run is retried from
						// the same start point.
						_lastRun = newLastRun;
						_processError = false;
					}
					catch(Exception ex)
					{
						tran.Rollback();
						throw ex;
					}
				}
				catch(Exception ex)
				{
					// Error ID 2 is raised once for each streak of failures; _processError stays
					// true until a run commits.
					if(!_processError)
					{
						OnCollectorError(new ErrorEventArgs(2, ex.Message));
					}
					_processError = true;
				}
				finally
				{
					if(_dbc.State == ConnectionState.Open)
					{
						_dbc.Close();
					}
				}
			}
		}
		#endregion
	}
}
