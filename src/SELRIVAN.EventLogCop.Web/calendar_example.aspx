<%@ Page Language="C#" %>
<%@ Register TagPrefix="cop" TagName="Calendar" Src="~/Calendar.ascx" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		_date.SelectedDate = new DateTime(2026, 12, 24);
	}
</script>
<html>
<head><title>EventLogCop: Calendar</title></head>
<body>
<form runat="server">
<p>Date: <cop:Calendar id="_date" runat="server" /></p>
</form>
</body>
</html>
