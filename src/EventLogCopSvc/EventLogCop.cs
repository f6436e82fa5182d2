using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Timers;
using SELRIVAN.EventLogCop;

namespace SELRIVAN.EventLogCop
{
	public class EventLogCop : System.ServiceProcess.ServiceBase
	{
		private System.ComponentModel.Container components = null;
		
		private Mailer _mailer;
		private AlerterCollection _alerters;
		private CollectorCollection _collectors;
		private SqlConnection _dbc;
		private Hashtable _alerterErrors;
		private Timer _repeater;
		private Timer _refresher;
		private Timer _starter;				
		
		public EventLogCop()
		{
			// This call is required by the Windows.ServiceBase Component Designer.
			InitializeComponent();
		}

		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;

			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new EventLogCop() };

			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			AppSettingsReader settings = new AppSettingsReader();
			
			_dbc = new SqlConnection();
			_dbc.ConnectionString = (string)settings.GetValue("dbc.ConnectionString",typeof(string));												
						
			base.CanShutdown = true;
			this.ServiceName = "EventLogCop";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// If the database is down, Init0 only schedules a retry, so OnStart still returns and the
		/// service reports as started.
		/// </summary>
		protected override void OnStart(string[] args)
		{			
			Init0(this,null);
		}
 
		protected override void OnStop()
		{								
			if (_collectors != null)
			{
				foreach (Collector c in _collectors)
				{
					// stop collector interval timer
					c.Interval.Stop();									
				}
			}		
		}

		/// <summary>
		/// Called only because CanShutdown is set in InitializeComponent, and it is handled the
		/// same way as a stop.
		/// </summary>
		protected override void OnShutdown()
		{
			OnStop();
		}								
	
		/// <summary>
		/// Runs first from OnStart and then from the retry timer. Its catch also receives
		/// exceptions that Init1 throws while loading settings, so a missing setting is retried
		/// just like a database that cannot be reached.
		/// </summary>
		protected void Init0(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				_repeater = null;
				// check database connection here...
				_dbc.Open();					
				_dbc.Close();
				// if database connection OK continue to Init1
				Init1();
			}
			catch(Exception ex)
			{
				// 10 minutes timer for the calling systems to load their stuff
				_repeater = new Timer(600000);
				_repeater.Elapsed += new System.Timers.ElapsedEventHandler(Init0);
				_repeater.Enabled = true;
				_repeater.AutoReset = false;			
				
				EventLog.WriteEntry("Sql database is not accessible at this moment. The service will try to reconnect in ten minutes." + 
				"\nException: " + ex.Message + ".",EventLogEntryType.Information);
			}			
		}

		protected void Init1()
		{
			string smtp;
			string from;
			
			// call stored procedure to retrieve settings table
			try
			{
				_dbc.Open();							
				
				// call stored procedure to retrieve smtp
				SqlCommand cmd = new SqlCommand("sp90_getSetting",_dbc);
				cmd.CommandType = CommandType.StoredProcedure;				
				cmd.Parameters.Add("@Name",SqlDbType.NVarChar,50);
				cmd.Parameters.Add("@Value",SqlDbType.NText,255).Direction = ParameterDirection.Output;	
				cmd.Parameters["@Name"].Value = "smtp";						
				cmd.ExecuteNonQuery();
				// The cast throws if the stored value is NULL. That ends up in the catch below,
				// which logs event 91.
				smtp = (string)cmd.Parameters["@Value"].Value;
				
				// call stored procedure to retrieve mailfrom
				cmd.Parameters["@Name"].Value = "mailfrom";						
				cmd.ExecuteNonQuery();
				from = (string)cmd.Parameters["@Value"].Value;

				_dbc.Close();
			}
			catch (Exception ex)
			{		
				// Closed here so that the retry in Init0 can open it again.
				_dbc.Close();
				string msg = "An error occured during loading initial settings from database." +
					"\n\nException message: " + ex.Message;
				
				EventLog.WriteEntry(msg, EventLogEntryType.Error, 91);
				throw new Exception(msg);
			}		
			
			// initialize mailer component
			_mailer = new Mailer(smtp,from);
			_mailer.MailError += new ErrorEventHandler(MailError);
			
			// Initialize all Collectors and Alerters in another call giving the event to fully create an instance of our object
			// in case anyone tries to use it inside the initialization call
			_starter = new Timer(1000);
			_starter.Elapsed += new System.Timers.ElapsedEventHandler(Init2);
			_starter.AutoReset = false;
			_starter.Enabled = true;								
			
			// Initialize timer for refreshing service
			_refresher = new Timer(900000);
			_refresher.Elapsed += new System.Timers.ElapsedEventHandler(RefreshSvc);
			_refresher.Enabled = true;
		}
		
		/// <summary>
		/// Also called from RefreshSvc to reload everything. Alerters must be built before
		/// collectors because CollectorCollection receives _alerters.
		/// </summary>
		protected void Init2(object sender, System.Timers.ElapsedEventArgs e)
		{
			// initialize alerters
			try
			{	
				// A new table restarts every alerter's error count after each reload.
				_alerterErrors = new Hashtable();				

				_alerters = new AlerterCollection(_dbc.ConnectionString);				
				
				foreach(IAlerter a in _alerters)
				{
					a.AlerterError += new ErrorEventHandler(AlerterError);
					// All alerters and collectors send through the single shared mailer.
					a.Mail += new MailEventHandler(_mailer.Send);
					a.InitializeAlerter();					
				}
			}
			catch (Exception ex)
			{				
				string msg = "An error occured during initialization of alerters." +
					"\n\nException message: " + ex.Message;
				
				EventLog.WriteEntry(msg,EventLogEntryType.Error,92);
				throw new Exception(msg);
			}
			
			// initialize collectors
			try
			{				
				// kill all currently running instances to prevent duplicity
				if (_collectors != null)
				{
					// Old collectors are stopped and flushed before they are replaced, so they do
					// not keep collecting alongside the new ones.
					foreach(Collector c in _collectors)
					{
						// stop timers
						c.Interval.Stop();	
						// force collection of events now so that no new collecting and correpsonding alerting is started while we are refreshing the service
						c.Collect();
					}
				}

				// refresh collectors list and get new instances
				_collectors = new CollectorCollection(_dbc.ConnectionString,_alerters);				

				foreach(Collector c in _collectors)
				{
					c.CollectorError += new ErrorEventHandler(CollectorError);
					c.Mail += new MailEventHandler(_mailer.Send);						
					c.InitializeCollector();
				}
			}
			catch (Exception ex)
			{
				string msg = "An error occured during initialization of collectors." +
					"\n\nException message: " + ex.Message;
				
				EventLog.WriteEntry(msg,EventLogEntryType.Error,93);
				throw new Exception(msg);
			}									
		}
				
		// Refreshes the service - all currently running instances of Collectors and Alerters are destroyed and new ones created
		protected void RefreshSvc(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{					
				_dbc.Open();						
				SqlCommand cmd;
				
				// delete history
				cmd = new SqlCommand("sp90_delHistory",_dbc);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.ExecuteNonQuery();
				
				// get number of pending requests for refreshing the service
				cmd = new SqlCommand("sp90_getSetting",_dbc);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.Add("@Name",SqlDbType.NVarChar,50);							
				cmd.Parameters.Add("@Value",SqlDbType.NText,255).Direction = ParameterDirection.Output;	
				cmd.Parameters["@Name"].Value = "pendingreq";						
				cmd.ExecuteNonQuery();
				string pendingreq = (string)cmd.Parameters["@Value"].Value;
				
				// refresh service if there is any pending request for refresh
				if (int.Parse(pendingreq) > 0)
				{
					// refresh service
					Init2(this,null);
					
					// set number of pending requests to zero
					cmd = new SqlCommand("sp90_setSetting",_dbc);
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.Add("@Name",SqlDbType.NVarChar,50);
					cmd.Parameters.Add("@Value",SqlDbType.NText,255);	
					cmd.Parameters["@Name"].Value = "pendingreq";						
					cmd.Parameters["@Value"].Value = "0";						
					cmd.ExecuteNonQuery();					
							
					EventLog.WriteEntry("Service was successfully refreshed.",EventLogEntryType.Information);				
				}
			}
			catch(Exception ex)
			{
				EventLog.WriteEntry("Can't refresh the service because of error " + ex.Message + 
					". Changes will not come in effect until the service is restarted.",EventLogEntryType.Error);
			}
			finally
			{
				// The connection may already be closed or may never have opened. Closing it here
				// lets the next tick open it again.
				if (_dbc.State == ConnectionState.Open)
				{
					_dbc.Close();
				}
			}	
		}
		
		protected void MailError(object sender, ErrorEventArgs e)
		{		
			string msg = "An error occured in Mailer component of EventLog Cop Service." +
										    	"\n\nPossible reasons:\n- Mailserver is not set or mailserver error. Please check mail settings." +
										    	"\n- The sender address is not set. Please check mail settings." +
				"\n\nException message:\n" + e.ErrorMessage;
			
			EventLog.WriteEntry(msg,EventLogEntryType.Warning,e.ErrorId);
		}
	
		// Logs event for problem during alerting
		// Disables the problematic Alerter if it is repeatedly giving lot same error  
		protected void AlerterError(object sender, ErrorEventArgs e)
		{
			int alerterId = ((IAlerter)sender).Id;

			// remember how many times we seen this error
			if (_alerterErrors.ContainsKey(alerterId))
			{
				_alerterErrors[alerterId] = (int) _alerterErrors[alerterId] + 1;
			}
			else
			{
				_alerterErrors.Add(alerterId,1);
			}			

			if( (int) _alerterErrors[alerterId] <= 10 )
			{
				string msg = "";
				
				// Only ids 10 and 11 get a message. Any other id writes an empty entry.
				switch(e.ErrorId)
				{
					// message on initialization error
					case 10:
						msg = msg + "An error occured during Alerter ID " + alerterId + 
							" initialization." +
							"\n\nPossible reasons:" + 
							"\n- SQL Server connection error. Please check server and database name and if the server is running." + 
							"\n\nException message:\n" + e.ErrorMessage;						
						break;
					// message on alerting error
					case 11:
						msg = msg + "An error occured during event processing in Alerter ID " + alerterId +
							".\n\nException message:\n" + e.ErrorMessage;						
						break;
				}
				
				EventLog.WriteEntry(msg,EventLogEntryType.Warning,e.ErrorId);			
			}
			else
			{
				string msg = "Alerter ID " + alerterId + 
					" threw more than 10 exceptions since the service was started. The alerter will be disabled.";
				
				EventLog.WriteEntry(msg,EventLogEntryType.Error,95);
				
				// disables the alerter
				_alerters.RemoveById(alerterId);
			}			
		}

		// Logs event for problem during collecting
		protected void CollectorError(object sender, ErrorEventArgs e)
		{
			int collectorId = ((Collector)sender).Id;
			string msg = "";
			
			// Only ids 1 and 2 get a message. The ErrorId is also used as the event id.
			switch(e.ErrorId)
			{
				// message on initialization error
				case 1:
					msg = msg + "An error occured during Collector ID " + collectorId + 
						" initialization." +
						"\n\nPossible reasons:" + 
						"\n- SQL Server connection error. Please check server and database name and if the server is running." + 
						"\n\nException message:\n" + e.ErrorMessage;						
					break;
				// message on collecting error
				case 2:
					msg = msg + "An error occured during collecting events (Collector ID " + collectorId + ")" + 
						"\n\nPossible reasons:" +
						"\n- SQL Server connection error. Please check server and database name and if the server is running." +
						"\n- Can't connect to target host. Please check if the computer is running and accessible and the service account has appropriate rights to read the log." +
						"\n\nException message:\n" + e.ErrorMessage;						
					break;
			}
			
			EventLog.WriteEntry(msg,EventLogEntryType.Warning,e.ErrorId);			
		}				
	}
}
