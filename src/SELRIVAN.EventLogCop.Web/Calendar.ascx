<%@ Control Language="C#" Inherits="SELRIVAN.EventLogCop.Calendar" AutoEventWireup="false" %>
<asp:Literal id="vdate" runat="server" />
