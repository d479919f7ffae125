<%@ Page Title="Attachments" Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" %>
<%@ Register TagPrefix="uc" TagName="attachments" Src="~/controls/admin/attachments.ascx" %>
<%@ Import Namespace="framework_business" %>
<%@ Import Namespace="framework_library" %>
<script runat="server">
    // Host of the attachments control: the owner comes from the query string into the session.
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                foreach (string key in new string[] { "moduleId", "entityId", "fieldNameFile", "HistorySurfaceItemId", "docName" })
                {
                    if (Request.QueryString[key] != null) { Session[key] = Request.QueryString[key]; }
                    else { utils.disposeSession(key); }
                }
                foreach (string key in new string[] { "product", "note", "task", "surface", "surfaceItem", "Attachment" }) { utils.disposeSession(key); }
                if (Request.QueryString["moduleId"] == pNums.Module.Product.GetHashCode().ToString())
                {
                    foreach (oProduct product in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", Request.QueryString["entityId"], "", "pal_", false)) { Session["product"] = product; }
                }
                ucAttachments.ReloadControl();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
</script>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <uc:attachments ID="ucAttachments" runat="server" />
</asp:Content>
