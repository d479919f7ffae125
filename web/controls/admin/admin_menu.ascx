<%@ Control Language="C#" AutoEventWireup="true" Src="admin_menu.ascx.cs" Inherits="controls_admin_menu" %>
<nav class="navbar navbar-default">
    <div class="container-fluid">
        <div class="navbar-header"><a class="navbar-brand" href="Admin.aspx">Admin</a></div>
        <asp:Label ID="lblPalletteMenu" runat="server" />
    </div>
</nav>
