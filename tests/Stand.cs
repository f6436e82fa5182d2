using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests share: the database behind stubs/tds, the event log folder and the mail folder that
/// stubs/start and the README's test command set up.
/// </summary>
static class Stand
{
	public static readonly string Db = ConfigurationManager.AppSettings["dbc.ConnectionString"];
	public const string MailFolder = "/tmp/eventlogcop/mail/new";

	/// <summary>A fresh name; with a short prefix, as a log name its first eight characters (all that Mono compares) stay apart from other logs.</summary>
	public static string Unique(string prefix)
	{
		return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	/// <summary>Runs a stored procedure as the admin site does, with @ID first, and returns its @ID.</summary>
	public static int Save(string procedure, int id, params object[] nameValues)
	{
		using (var cn = new SqlConnection(Db))
		{
			cn.Open();
			var cmd = new SqlCommand(procedure, cn) { CommandType = CommandType.StoredProcedure };
			cmd.Parameters.Add("@ID", SqlDbType.Int).Direction = ParameterDirection.InputOutput;
			cmd.Parameters["@ID"].Value = id;
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
			}
			if (procedure == "sp10_setAlerterMail")
			{
				cmd.Parameters["@Name"].Direction = ParameterDirection.InputOutput;
			}
			cmd.ExecuteNonQuery();
			return (int)cmd.Parameters["@ID"].Value;
		}
	}

	public static int SaveCollector(string log, int interval, string mailTo, bool enabled)
	{
		return Save("sp20_setCollector", 0, "@NetworkName", "localhost", "@Log", log, "@Interval", interval,
			"@Description", "test", "@UserName", "", "@Password", "", "@MailTo", mailTo, "@Subject", "collector " + log,
			"@Enabled", enabled);
	}

	/// <summary>Saves an alerter as the admin page sends it: 0, -1 and "" mean any.</summary>
	public static int SaveAlerter(bool enabled, int source, int type, string message, string entrySource, int eventId,
		string user, string subject, int maxCount)
	{
		return Save("sp10_setAlerterMail", 0, "@Name", subject, "@Enabled", enabled, "@rSource", source, "@rSourceGroup", 0,
			"@rEventLogEntryType", type, "@Message", message, "@Source", entrySource, "@EventID", eventId,
			"@UserName", user, "@MailTo", "ops@localhost", "@Subject", subject, "@MaxCount", maxCount);
	}

	/// <summary>Reads one value straight from MariaDB, to check what a job stored.</summary>
	public static string Query(string sql)
	{
		var p = Process.Start(new ProcessStartInfo("mariadb", "-N -B -u eventlogcop -peventlogcop EventLogCop -e \"" + sql + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true });
		var output = p.StandardOutput.ReadToEnd().Trim();
		p.WaitForExit();
		return output;
	}

	public static string PendingRequests()
	{
		return Query("SELECT s.Value FROM Setting s WHERE s.Name = 'pendingreq'");
	}

	public static EventLogEntry WriteEntry(string log, string message, EventLogEntryType type, int eventId)
	{
		var source = log + "App";
		if (!EventLog.SourceExists(source))
		{
			EventLog.CreateEventSource(source, log);
		}
		EventLog.WriteEntry(source, message, type, eventId);
		return new EventLog(log).Entries.Cast<EventLogEntry>().Last(e => e.Message == message);
	}

	public static string[] Mails(string text)
	{
		return Directory.GetFiles(MailFolder).Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray();
	}

	public static string[] ApplicationLog(DateTime since, string text)
	{
		try
		{
			return new EventLog("Application").Entries.Cast<EventLogEntry>()
				.Where(e => e.TimeGenerated >= since.AddSeconds(-1) && e.Message.Contains(text)).Select(e => e.Message).ToArray();
		}
		catch (Exception)
		{
			// No entry yet, or the service is still writing its file: WaitFor reads again.
			return new string[0];
		}
	}

	public static bool WaitFor(Func<bool> condition, int seconds)
	{
		for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(1000))
		{
			if (condition())
			{
				return true;
			}
		}
		return condition();
	}

	/// <summary>Runs a command as a user would, with MONO_IOMAP set and no input.</summary>
	public static Process Run(string command, string arguments)
	{
		var start = new ProcessStartInfo(command, arguments)
			{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
		start.EnvironmentVariables["MONO_IOMAP"] = "all";
		var p = Process.Start(start);
		p.StandardInput.Close();
		return p;
	}
}
