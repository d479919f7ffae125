<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="Users" %>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        Control users = LoadControl("~/controls/admin/admin_users.ascx");
        users.ID = "users";
        plcUsers.Controls.Add(users);
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:PlaceHolder ID="plcUsers" runat="server" />
</asp:Content>
