<%@ Page Language="C#" Inherits="SELRIVAN.EventLogCop.alerters.alerter_detail" AutoEventWireup="false" %>
<html>
<head><title>EventLogCop: Alerter</title><script type="text/javascript" src="/lib/common.js"></script></head>
<body>
<form runat="server">
<h1>Alerter <asp:Literal id="_id" runat="server" /></h1>
<p><a href="alerter_list.aspx">Alerters</a></p>
<table>
	<tr><td>Name</td><td><asp:TextBox id="_name" runat="server" MaxLength="255" />
		<asp:RequiredFieldValidator id="_nameValidator" runat="server" ControlToValidate="_name" ErrorMessage="Enter a name." /></td></tr>
	<tr><td>Enabled</td><td><asp:CheckBox id="_enabled" runat="server" Checked="true" /></td></tr>
	<tr><td>Collector</td><td><asp:DropDownList id="_collector" runat="server" /></td></tr>
	<tr><td>Collector group</td><td><asp:DropDownList id="_collectorGroup" runat="server" /></td></tr>
	<tr><td>Entry type</td><td><asp:DropDownList id="_eventType" runat="server" /></td></tr>
	<tr><td>Message contains</td><td><asp:TextBox id="_message" runat="server" MaxLength="50" /></td></tr>
	<tr><td>Source</td><td><asp:TextBox id="_source" runat="server" MaxLength="255" /></td></tr>
	<tr><td>Event ID</td><td><asp:TextBox id="_eventId" runat="server" />
		<asp:RangeValidator id="_eventIdValidator" runat="server" ControlToValidate="_eventId" Type="Integer" MinimumValue="0" MaximumValue="2147483647" ErrorMessage="Enter a whole number." /></td></tr>
	<tr><td>User name</td><td><asp:TextBox id="_user" runat="server" MaxLength="255" /></td></tr>
	<tr><td>Mail to</td><td><asp:TextBox id="_mailTo" runat="server" MaxLength="255" />
		<asp:RequiredFieldValidator id="_mailToValidator" runat="server" ControlToValidate="_mailTo" ErrorMessage="Enter an address." /></td></tr>
	<tr><td>Subject</td><td><asp:TextBox id="_subject" runat="server" MaxLength="255" /></td></tr>
	<tr><td>Mails a day</td><td><asp:DropDownList id="_maxCount" runat="server" /></td></tr>
</table>
<asp:Button id="_btnSave" runat="server" Text="Save" OnClick="AlerterSave" />
<asp:Button id="_btnDel" runat="server" Text="Delete" OnClick="AlerterDelete" Enabled="false" CausesValidation="false" />
<script type="text/javascript">
	// An alerter watches either one collector or one group.
	var collector = document.getElementById('<asp:Literal id="_jsSource" runat="server" />');
	var collectorGroup = document.getElementById('<asp:Literal id="_jsSourceGroup" runat="server" />');
	collector.onchange = function () { if (collector.value != '0') collectorGroup.value = '0'; };
	collectorGroup.onchange = function () { if (collectorGroup.value != '0') collector.value = '0'; };
	<asp:Literal id="_runJavaScript" runat="server" />;
</script>
</form>
</body>
</html>
