<%@ Page Language="C#" Inherits="SELRIVAN.EventLogCop.alerters.alerter_list" AutoEventWireup="false" %>
<html>
<head><title>EventLogCop: Alerters</title></head>
<body>
<form runat="server">
<h1>Alerters</h1>
<p><a href="alerter_detail.aspx">New alerter</a> | <a href="/collectors/collector_list.aspx">Collectors</a></p>
<asp:DataGrid id="_alerterlist" runat="server" AutoGenerateColumns="false">
	<Columns>
		<asp:HyperLinkColumn HeaderText="Name" DataTextField="Name" DataNavigateUrlField="ID" DataNavigateUrlFormatString="alerter_detail.aspx?id={0}" />
		<asp:TemplateColumn HeaderText="Enabled">
			<ItemTemplate><%# GetEnabled((bool)DataBinder.Eval(Container.DataItem, "Enabled")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn HeaderText="Mail to" DataField="MailTo" />
		<asp:BoundColumn HeaderText="Subject" DataField="Subject" />
		<asp:BoundColumn HeaderText="Mails a day" DataField="MaxCount" />
	</Columns>
</asp:DataGrid>
</form>
</body>
</html>
