<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="Content" %>
<%@ Register TagPrefix="uc" TagName="content" Src="~/controls/admin/content.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <uc:content ID="ucContent" runat="server" />
</asp:Content>
