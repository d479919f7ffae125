<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="Campaigns" %>
<script runat="server">
    protected void Page_Init(object sender, EventArgs e)
    {
        Control campaigns = LoadControl("~/controls/admin/campaigns.ascx");
        campaigns.ID = "campaigns";
        plcCampaigns.Controls.Add(campaigns);
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <asp:PlaceHolder ID="plcCampaigns" runat="server" />
</asp:Content>
