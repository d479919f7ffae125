<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="Surface Apps" %>
<%@ Register TagPrefix="uc" TagName="surface" Src="~/controls/admin/surface.ascx" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <uc:surface ID="ucSurface" runat="server" />
</asp:Content>
