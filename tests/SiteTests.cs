/*
 * Drives the admin site's alerter, collector and calendar pages through Browser and checks the
 * returned HTML and the rows the database holds after each post. The alerter flow also expects a
 * save and a delete each to raise the pendingreq setting by one.
 */
using System;
using System.Diagnostics;
using Xunit;

public class SiteTests
{
	/// <summary>
	/// Markup of a selected dropdown option, used to check which choice a shown record restores.
	/// </summary>
	static string Selected(string value)
	{
		return "<option selected=\"selected\" value=\"" + value + "\">";
	}

	[Fact]
	public void AlertersAreSavedListedShownAndDeleted()
	{
		var log = Stand.Unique("L");
		var collector = Stand.SaveCollector(log, 5, "", false);
		var name = Stand.Unique("site ");
		var page = new Browser().Get("/alerters/alerter_detail.aspx");
		// A new alerter page lists the collector as localhost\log and offers the entry types.
		Assert.Contains("localhost\\" + log + "</option>", page.Html);
		Assert.Contains(">Error</option>", page.Html);

		var pending = int.Parse(Stand.PendingRequests());
		page.Post("_btnSave", "Save", "_name", name, "_mailTo", "ops@localhost", "_collector", collector.ToString());
		Assert.Contains("showMsg('save01.shtm'", page.Html);
		var id = Stand.Query("SELECT a.ID FROM Alerter a WHERE a.Name = '" + name + "'");
		Assert.Equal(pending + 1, int.Parse(Stand.PendingRequests()));
		Assert.Contains("alerter_detail.aspx?id=" + id + "\">" + name + "</a>", new Browser().Get("/alerters/alerter_list.aspx").Html);

		var shown = new Browser().Get("/alerters/alerter_detail.aspx?id=" + id);
		Assert.Contains("value=\"" + name + "\"", shown.Html);
		Assert.Contains(Selected(collector.ToString()), shown.Html);
		// An id with no row (-1) shows message page alerter_detail01 instead of the record.
		Assert.Contains("showMsg('/alerters/alerter_detail01.shtm'", new Browser().Get("/alerters/alerter_detail.aspx?id=-1").Html);

		// Posts with an empty name, an empty mail-to or a non-numeric event id must be refused;
		// the unchanged count shows that none was saved.
		var count = Stand.Query("SELECT COUNT(*) FROM Alerter");
		new Browser().Get("/alerters/alerter_detail.aspx").Post("_btnSave", "Save", "_name", "", "_mailTo", "ops@localhost");
		new Browser().Get("/alerters/alerter_detail.aspx").Post("_btnSave", "Save", "_name", name, "_mailTo", "");
		new Browser().Get("/alerters/alerter_detail.aspx").Post("_btnSave", "Save", "_name", name, "_mailTo", "ops@localhost", "_eventId", "4x");
		Assert.Equal(count, Stand.Query("SELECT COUNT(*) FROM Alerter"));

		shown.Post("_btnDel", "Delete");
		Assert.EndsWith("/alerters/alerter_list.aspx", shown.Url.AbsolutePath);
		Assert.DoesNotContain(name, shown.Html);
		Assert.Equal(pending + 2, int.Parse(Stand.PendingRequests()));
	}

	[Fact]
	public void CollectorsAreFoundSavedShownAndDeleted()
	{
		var log = Stand.Unique("L");
		Stand.WriteEntry(log, "log created", EventLogEntryType.Information, 1);
		var page = new Browser().Get("/collectors/collector_detail.aspx");
		// A search with an empty computer name gives message page collector_detail02.
		Assert.Contains("showMsg('collector_detail02.shtm'", page.Post("_btnSearch", "Search", "_computer1", "").Html);
		page.Post("_btnSearch", "Search", "_computer1", "localhost");
		Assert.Contains("<option value=\"" + log + "\">", page.Html);
		Assert.Contains("var frmReady = true;", page.Html);

		// Hours "01" and minutes "30" are stored as an Interval of 1 × 60 + 30 = 90, which the
		// next query checks.
		page.Post("_btnSave", "Save", "_log", log, "_hours", "01", "_minutes", "30", "_description", "site");
		Assert.Contains("showMsg('save01.shtm'", page.Html);
		var id = Stand.Query("SELECT s.ID FROM Source s WHERE s.Log = '" + log + "'");
		Assert.Equal("90", Stand.Query("SELECT s.`Interval` FROM Source s WHERE s.ID = " + id));
		Assert.Contains("collector_detail.aspx?id=" + id + "\">localhost</a>", new Browser().Get("/collectors/collector_list.aspx").Html);
		// A LastError holding quotes and angle brackets must come back HTML-encoded in the list's
		// title attribute.
		Stand.Query("UPDATE Source s SET s.`Accessible` = 0, s.LastError = CONCAT('Log ', CHAR(34), 'x', CHAR(34), ' <gone>') WHERE s.ID = " + id);
		Assert.Contains("title=\"Log &quot;x&quot; &lt;gone&gt;\"", new Browser().Get("/collectors/collector_list.aspx").Html);

		// Posts back from the _access checkbox with mail-to and subject filled in, then saves; the
		// shown record must keep hours, minutes and mail-to.
		page.Post("_access", "on", "__EVENTTARGET", "_access", "_mailto", "ops@localhost", "_subject", "site");
		page.Post("_btnSave", "Save");
		var shown = new Browser().Get("/collectors/collector_detail.aspx?id=" + id);
		Assert.Contains(Selected("01"), shown.Html);
		Assert.Contains(Selected("30"), shown.Html);
		Assert.Contains("value=\"ops@localhost\"", shown.Html);
		// Posting back with _access unset removes the mail-to value from the page.
		shown.Post("_access", null, "__EVENTTARGET", "_access");
		Assert.DoesNotContain("value=\"ops@localhost\"", shown.Html);
		Assert.Contains("showMsg('/collectors/collector_detail01.shtm'", new Browser().Get("/collectors/collector_detail.aspx?id=-1").Html);

		shown.Post("_btnDel", "Delete");
		Assert.EndsWith("/collectors/collector_list.aspx", shown.Url.AbsolutePath);
		Assert.Equal("0", Stand.Query("SELECT COUNT(*) FROM Source s WHERE s.ID = " + id));
	}

	[Fact]
	public void CalendarShowsItsDateAndOpensThePopup()
	{
		var page = new Browser().Get("/calendar_example.aspx").Html;
		// The example page carries a fixed date, shown as short date text and as ticks in the
		// hidden _date_ticks field that the popup link reads.
		Assert.Contains(new DateTime(2026, 12, 24).ToShortDateString(), page);
		Assert.Contains("id=\"_date_ticks\" name=\"_date_ticks\" value=\"" + new DateTime(2026, 12, 24).Ticks + "\"", page);
		Assert.Contains("window.open('/lib/calendar.aspx?sdate=' + _date_ticks.value +'&control=_date", page);
		// The popup opened with those ticks shows that month and a pick link for the same ticks.
		var popup = new Browser().Get("/lib/calendar.aspx?sdate=" + new DateTime(2026, 12, 24).Ticks + "&control=_date").Html;
		Assert.Contains("December 2026", popup);
		Assert.Contains("pick('" + new DateTime(2026, 12, 24).Ticks + "'", popup);
	}
}
