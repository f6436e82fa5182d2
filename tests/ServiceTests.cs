/*
 * Runs the service as a process under mono-service and as an in-process subclass, and checks its
 * results through the database, the mail folder and the Application log. The process tests start
 * it with a lock file in its own folder and stop it with kill so that OnStop runs; the in-process
 * tests call OnStart, RefreshSvc and OnStop through the subclass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class ServiceTests
{
	static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

	/// <summary>
	/// Exposes the service's protected start, refresh and stop members to the tests.
	/// </summary>
	class Cop : SELRIVAN.EventLogCop.EventLogCop
	{
		public void Start() { OnStart(null); }
		public void Refresh() { RefreshSvc(this, null); }
		public new void Stop() { OnStop(); }
	}

	static Process StartService(string folder)
	{
		return Stand.Run("mono-service", "--no-daemon -l:" + folder + "/svc.lock " + folder + "/EventLogCopSvc.exe");
	}

	/// <summary>Ends the service as mono-service documents it, so that OnStop runs and the lock file goes.</summary>
	static void StopService(Process service)
	{
		Stand.Run("kill", service.Id.ToString()).WaitForExit();
		Assert.True(service.WaitForExit(20000));
	}

	[Fact]
	public void ServiceStoresNewEntriesAndMailsTheMatchingOne()
	{
		var log = Stand.Unique("L");
		var subject = Stand.Unique("service ");
		Stand.WriteEntry(log, "log created", EventLogEntryType.Information, 1);
		var source = Stand.SaveCollector(log, 1, "", true);
		var alerter = Stand.SaveAlerter(true, source, 0, "disk", "", -1, "", subject, 5);
		// A collector on a log that doesn't exist, whose failure must reach the Application log
		// exactly once.
		var missing = Stand.SaveCollector(Stand.Unique("NoSuchLog"), 1, "", true);
		var since = DateTime.Now;
		var service = StartService(Bin);
		try
		{
			// Gives the service time to start before the entries it must find as new are written.
			Thread.Sleep(8000);
			var match = Stand.WriteEntry(log, Stand.Unique("disk full "), EventLogEntryType.Error, 42);
			var other = Stand.WriteEntry(log, Stand.Unique("all fine "), EventLogEntryType.Information, 43);
			var stored = "SELECT COUNT(*) FROM EventLogEntry e WHERE e.rSource = " + source + " AND e.Message LIKE '%";

			// Waits up to 200 seconds, because a run leaves the entries of the last minute for a
			// later one.
			Assert.True(Stand.WaitFor(() => Stand.Query(stored + match.Message + "'") == "1", 200));
			Assert.True(Stand.WaitFor(() => Stand.Mails(match.Message).Length == 1, 10));
			Assert.Contains("Subject: EventLogCop: " + subject, Stand.Mails(match.Message)[0]);
			Assert.Equal("1", Stand.Query(stored + other.Message + "'"));
			Assert.Empty(Stand.Mails(other.Message));
			Assert.Single(Stand.ApplicationLog(since, "An error occured during collecting events (Collector ID " + missing + ")"));
		}
		finally
		{
			StopService(service);
			Stand.Save("sp20_delCollector", source);
			Stand.Save("sp20_delCollector", missing);
			Stand.Save("sp10_delAlerter", alerter);
		}
	}

	[Fact]
	public void ServiceWithTheDatabaseDownWritesThatItRetries()
	{
		var folder = Path.Combine(Path.GetTempPath(), Stand.Unique("copdown"));
		Directory.CreateDirectory(folder);
		foreach (var file in new[] { "EventLogCopSvc.exe", "SELRIVAN.EventLogCop.dll" })
		{
			File.Copy(Path.Combine(Bin, file), Path.Combine(folder, file));
		}
		File.WriteAllText(Path.Combine(folder, "EventLogCopSvc.exe.config"),
			File.ReadAllText(Path.Combine(Bin, "EventLogCopSvc.exe.config")).Replace("127.0.0.1", "127.0.0.1,1"));
		var since = DateTime.Now;
		var service = StartService(folder);
		try
		{
			Assert.True(Stand.WaitFor(() => Stand.ApplicationLog(since, "Sql database is not accessible").Any(), 60));
		}
		finally
		{
			StopService(service);
		}
	}

	[Fact]
	public void StartWithANullSettingFailsOnceAndTheRetryStarts()
	{
		var cop = new Cop();
		var since = DateTime.Now;
		Stand.Query("UPDATE Setting s SET s.Value = NULL WHERE s.Name = 'mailfrom'");
		try
		{
			cop.Start();
		}
		finally
		{
			// Restores the setting before any assert, so a failure still leaves the database as
			// the other tests need it.
			Stand.Query("UPDATE Setting s SET s.Value = 'eventlogcop@localhost' WHERE s.Name = 'mailfrom'");
		}
		Assert.Contains("loading initial settings", Assert.Single(Stand.ApplicationLog(since, "Sql database is not accessible")));
		// A second start runs Init0 as its retry timer does.
		cop.Start();
		Thread.Sleep(3000);
		cop.Stop();
		// Still a single message: the second start found the setting and logged no new failure.
		Assert.Single(Stand.ApplicationLog(since, "Sql database is not accessible"));
	}

	[Fact]
	public void RefreshWithPendingRequestsRebuildsAndClearsThem()
	{
		var cop = new Cop();
		cop.Start();
		Thread.Sleep(3000);
		// Deleting an alerter through the stored procedure leaves pendingreq above 0 when Refresh
		// runs.
		Stand.Save("sp10_delAlerter", -1);
		Assert.NotEqual("0", Stand.PendingRequests());
		var since = DateTime.Now;
		cop.Refresh();
		cop.Stop();
		Assert.Single(Stand.ApplicationLog(since, "Service was successfully refreshed."));
		Assert.Equal("0", Stand.PendingRequests());
	}
}
