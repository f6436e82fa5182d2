<%@ Page Language="C#" %>
<script runat="server">
	// The month of sdate (ticks; today when there are none), and the control whose fields a picked
	// day fills in the opener.
	DateTime Month()
	{
		long ticks;
		DateTime day = long.TryParse(Request.QueryString["sdate"], out ticks) && ticks > 0 ? new DateTime(ticks) : DateTime.Today;
		return new DateTime(day.Year, day.Month, 1);
	}

	string Link(DateTime month, string text)
	{
		return "<a href=\"calendar.aspx?sdate=" + month.Ticks + "&control=" + HttpUtility.UrlEncode(Request.QueryString["control"]) + "\">" + text + "</a>";
	}
</script>
<html>
<head><title>Calendar</title>
<script type="text/javascript">
	function pick(ticks, text) {
		var control = '<%= HttpUtility.JavaScriptStringEncode(Request.QueryString["control"]) %>';
		window.opener.document.getElementById(control + '_ticks').value = ticks;
		window.opener.document.getElementById(control + '_container').firstChild.nodeValue = text + '\u00a0';
		window.close();
	}
</script>
</head>
<body>
<% DateTime month = Month(); %>
<p><%= Link(month.AddMonths(-1), "&lt;") %> <%= month.ToString("MMMM yyyy") %> <%= Link(month.AddMonths(1), "&gt;") %></p>
<table>
	<tr><% for (int d = 0; d < 7; d++) { %><th><%= ((DayOfWeek)d).ToString().Substring(0, 2) %></th><% } %></tr>
	<tr><% for (int d = 0; d < (int)month.DayOfWeek; d++) { %><td></td><% } %>
	<% for (DateTime day = month; day.Month == month.Month; day = day.AddDays(1)) { %>
		<td><a href="#" onclick="pick('<%= day.Ticks %>', '<%= day.ToShortDateString() %>'); return false;"><%= day.Day %></a></td>
		<% if (day.DayOfWeek == DayOfWeek.Saturday) { %></tr><tr><% } %>
	<% } %></tr>
</table>
</body>
</html>
