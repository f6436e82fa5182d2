/*
 * Drives the library's AlerterMail, Collector and Mailer directly against the shared database,
 * event log and mail folder, and gathers their Mail and error events in lists for the asserts. It
 * checks each alerter filter on its own, a collector on a log that doesn't exist, two overlapping
 * collector runs, and a mailer at a reachable and an unreachable SMTP address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SELRIVAN.EventLogCop;
using Xunit;

public class LibraryTests
{
	static readonly string Log = "CopRules";

	/// <summary>
	/// Initializes one alerter by id and hands it the same entry the given number of times, so
	/// MaxCount can be checked; errors go to the caller's list.
	/// </summary>
	static List<MailEventArgs> Process(int alerterId, int source, EventLogEntry entry, int times, List<ErrorEventArgs> errors)
	{
		var mails = new List<MailEventArgs>();
		var alerter = new AlerterMail(alerterId, Stand.Db);
		alerter.Mail += (s, e) => mails.Add(e);
		alerter.AlerterError += (s, e) => errors.Add(e);
		alerter.InitializeAlerter();
		for (int i = 0; i < times; i++)
		{
			alerter.Process(source, entry);
		}
		return mails;
	}

	[Fact]
	public void AlerterMailMailsOnlyWhenEverySetFilterMatchesUpToMaxCount()
	{
		var source = Stand.SaveCollector(Log, 5, "", false);
		var other = Stand.SaveCollector(Log + "Other", 5, "", false);
		var entry = Stand.WriteEntry(Log, Stand.Unique("disk full "), EventLogEntryType.Error, 42);
		var errors = new List<ErrorEventArgs>();

		// Every filter is set to match the entry: type 1 (Error), "disk", the entry source Log +
		// "App" that WriteEntry uses, and event id 42; with MaxCount 2, three entries give two
		// mails.
		var all = Stand.SaveAlerter(false, source, 1, "disk", Log + "App", 42, "", Stand.Unique("all "), 2);
		var mails = Process(all, source, entry, 3, errors);
		Assert.Equal(2, mails.Count);
		Assert.Equal("ops@localhost", mails[0].To);
		Assert.Contains(entry.Message, mails[0].Body);
		// The same alerter stays silent for an entry that comes from another collector.
		Assert.Empty(Process(all, other, entry, 1, errors));

		// Each alerter differs from the entry in exactly one filter, so none may send a mail.
		var stoppers = new[]
		{
			Stand.SaveAlerter(false, source, 2, "", "", -1, "", "type", 5),
			Stand.SaveAlerter(false, source, 0, "cpu", "", -1, "", "message", 5),
			Stand.SaveAlerter(false, source, 0, "", "Other", -1, "", "source", 5),
			Stand.SaveAlerter(false, source, 0, "", "", 43, "", "event id", 5),
			Stand.SaveAlerter(false, source, 0, "", "", -1, "someone", "user", 5),
		};
		foreach (var id in stoppers)
		{
			Assert.Empty(Process(id, source, entry, 1, errors));
		}
		Assert.Empty(errors);

		// An alerter id with no row gives exactly one error, number 10.
		Process(-1, source, entry, 1, errors);
		Assert.Equal(10, Assert.Single(errors).ErrorId);
	}

	[Fact]
	public void CollectorOnAMissingLogMailsOnceMarksTheSourceAndRaisesErrorTwoOnce()
	{
		var log = Stand.Unique("NoSuchLog");
		var id = Stand.SaveCollector(log, 5, "collector@localhost", false);
		var mails = new List<MailEventArgs>();
		var errors = new List<ErrorEventArgs>();
		var collector = new Collector(id, Stand.Db, new AlerterCollection(Stand.Db));
		collector.Mail += (s, e) => mails.Add(e);
		collector.CollectorError += (s, e) => errors.Add(e);
		collector.InitializeCollector();
		collector.Collect();
		// Stopping the interval timer leaves the single Collect call as the only run.
		collector.Interval.Stop();

		Assert.Equal("collector@localhost", Assert.Single(mails).To);
		Assert.Equal(2, Assert.Single(errors).ErrorId);
		// The Source row is read as "Accessible:LastError"; "0:" shows the source marked
		// inaccessible, with the raised message stored.
		var source = Stand.Query("SELECT CONCAT(s.Accessible, ':', s.LastError) FROM Source s WHERE s.ID = " + id);
		Assert.StartsWith("0:", source);
		Assert.Contains(errors[0].ErrorMessage, source);
	}

	[Fact]
	public void CollectorRunsThatOverlapStoreEachEntryOnce()
	{
		var log = Stand.Unique("L");
		for (int i = 0; i < 50; i++)
		{
			Stand.WriteEntry(log, "entry " + i, EventLogEntryType.Information, i);
		}
		var id = Stand.SaveCollector(log, 5, "", false);
		var errors = new List<ErrorEventArgs>();
		var collector = new Collector(id, Stand.Db, new AlerterCollection(Stand.Db));
		collector.CollectorError += (s, e) => errors.Add(e);
		collector.InitializeCollector();
		collector.Interval.Stop();
		// The entries leave the last minute, which every run leaves for later.
		Thread.Sleep(61000);
		// Two runs over the same fifty entries at once; a count of 50 shows that none was stored
		// twice.
		var runs = new[] { new Thread(() => collector.Collect()), new Thread(() => collector.Collect()) };
		Array.ForEach(runs, run => run.Start());
		Array.ForEach(runs, run => run.Join());

		Assert.Empty(errors);
		Assert.Equal("50", Stand.Query("SELECT COUNT(*) FROM EventLogEntry e WHERE e.rSource = " + id));
	}

	[Fact]
	public void MailerSendsWithPrefixOrRaisesNinety()
	{
		var subject = Stand.Unique("mailer ");
		var errors = new List<ErrorEventArgs>();
		var mailer = new Mailer("127.0.0.1", "cop@localhost");
		mailer.MailError += (s, e) => errors.Add(e);
		mailer.Send(this, new MailEventArgs("ops@localhost", subject, "body"));
		Assert.Empty(errors);
		Assert.Single(Stand.Mails("Subject: EventLogCop: " + subject));

		var down = new Mailer("127.0.0.2", "cop@localhost");
		down.MailError += (s, e) => errors.Add(e);
		down.Send(this, new MailEventArgs("ops@localhost", subject, "body"));
		Assert.Equal(90, Assert.Single(errors).ErrorId);
	}
}
