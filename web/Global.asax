<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Routing" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        RouteTable.Routes.MapPageRoute("admin", "admin", "~/Login.aspx");
        RouteTable.Routes.MapPageRoute("error", "error", "~/Error.aspx");
        RouteTable.Routes.MapPageRoute("reset", "reset", "~/Reset.aspx");
    }
</script>
