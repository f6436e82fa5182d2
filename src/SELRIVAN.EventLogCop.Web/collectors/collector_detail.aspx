<%@ Page Language="C#" Inherits="SELRIVAN.EventLogCop.collectors.collector_detail" AutoEventWireup="false" %>
<html>
<head><title>EventLogCop: Collector</title><script type="text/javascript" src="/lib/common.js"></script></head>
<body>
<form runat="server">
<h1>Collector <asp:Literal id="_id" runat="server" /></h1>
<p><a href="collector_list.aspx">Collectors</a></p>
<table>
	<tr><td>Computer</td><td><asp:TextBox id="_computer1" runat="server" />
		<asp:Button id="_btnSearch" runat="server" Text="Search" OnClick="MachineSearch" />
		<asp:Literal id="_computer2" runat="server" /></td></tr>
	<tr><td>Log</td><td><asp:DropDownList id="_log" runat="server" Enabled="false" /></td></tr>
	<tr><td>Enabled</td><td><asp:CheckBox id="_enabled" runat="server" Enabled="false" /></td></tr>
	<tr><td>Interval</td><td><asp:DropDownList id="_hours" runat="server" Enabled="false" /> hours
		<asp:DropDownList id="_minutes" runat="server" Enabled="false" /> minutes</td></tr>
	<tr><td>Description</td><td><asp:TextBox id="_description" runat="server" MaxLength="500" Enabled="false" /></td></tr>
	<tr><td>Mail on errors</td><td><asp:CheckBox id="_access" runat="server" AutoPostBack="true" OnCheckedChanged="MailEnableDisable" Enabled="false" /></td></tr>
	<tr><td>Mail to</td><td><asp:TextBox id="_mailto" runat="server" MaxLength="255" Enabled="false" /></td></tr>
	<tr><td>Subject</td><td><asp:TextBox id="_subject" runat="server" MaxLength="255" Enabled="false" /></td></tr>
</table>
<asp:Button id="_btnSave" runat="server" Text="Save" OnClick="CollectorSave" Enabled="false" OnClientClick="return intervalSet();" />
<asp:Button id="_btnDel" runat="server" Text="Delete" OnClick="CollectorDelete" Enabled="false" />
<script type="text/javascript">
	// Save waits for a computer whose logs were found, and for an interval above zero.
	var frmReady = <asp:Literal id="_jsFrmReady" runat="server" />;
	var hours = document.getElementById('<asp:Literal id="_jsHour" runat="server" />');
	var minutes = document.getElementById('<asp:Literal id="_jsMin" runat="server" />');
	function intervalSet() { return frmReady && (hours.value != '00' || minutes.value != '00'); }
	<asp:Literal id="_runJavaScript" runat="server" />;
</script>
</form>
</body>
</html>
