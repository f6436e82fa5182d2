<%@ Page Language="C#" Inherits="SELRIVAN.EventLogCop.collectors.collector_list" AutoEventWireup="false" %>
<html>
<head><title>EventLogCop: Collectors</title></head>
<body>
<form runat="server">
<h1>Collectors</h1>
<p><a href="collector_detail.aspx">New collector</a> | <a href="/alerters/alerter_list.aspx">Alerters</a></p>
<asp:DataGrid id="_collectorlist" runat="server" AutoGenerateColumns="false">
	<Columns>
		<asp:HyperLinkColumn HeaderText="Computer" DataTextField="NetworkName" DataNavigateUrlField="ID" DataNavigateUrlFormatString="collector_detail.aspx?id={0}" />
		<asp:BoundColumn HeaderText="Log" DataField="Log" />
		<asp:BoundColumn HeaderText="Interval (minutes)" DataField="Interval" />
		<asp:BoundColumn HeaderText="Description" DataField="Description" />
		<asp:TemplateColumn HeaderText="Enabled">
			<ItemTemplate><%# GetEnabled((bool)DataBinder.Eval(Container.DataItem, "Enabled")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:TemplateColumn HeaderText="Accessible">
			<ItemTemplate><%# GetAccessible((bool)DataBinder.Eval(Container.DataItem, "Accessible"), (string)DataBinder.Eval(Container.DataItem, "LastError")) %></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
</form>
</body>
</html>
