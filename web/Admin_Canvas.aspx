<%@ Page Title="Pages" Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" %>
<%@ Register TagPrefix="uc" TagName="canvas" Src="~/controls/admin/canvas.ascx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <uc:canvas ID="ucCanvas" runat="server" />
</asp:Content>
