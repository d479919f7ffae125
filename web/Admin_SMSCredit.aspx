<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="SMS Credits" %>
<%@ Register TagPrefix="uc" TagName="smscredit" Src="~/controls/admin/smscredit.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <uc:smscredit ID="ucSMSCredit" runat="server" />
</asp:Content>
