<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="framework_library" %>
<%@ Import Namespace="framework_business" %>
<!DOCTYPE html>
<script runat="server">
    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        try
        {
            ArrayList alUsers = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email", txtEmail.Text.Trim(), "", "pal_", true);
            string strPassword = new encryption("PASSWORD_KEY_PLACEHOLDER").encryptValue(txtPassword.Text);
            foreach (oUser _User in alUsers)
            {
                if (_User.isActive && _User.password == strPassword)
                {
                    Session["user"] = _User;
                    Response.Redirect("Admin.aspx", false);
                    return;
                }
            }
            lblResult.Text = "Invalid e-mail or password";
        }
        catch (Exception ex)
        {
            exception.HandleException("Login:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
</script>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Sign in</title>
    <link rel="stylesheet" href="/lib/bootstrap/css/bootstrap.min.css" />
</head>
<body>
    <form id="form1" runat="server" class="container" style="max-width:360px;margin-top:60px">
        <h2>Sign in</h2>
        <asp:Label ID="lblResult" runat="server" CssClass="text-danger" />
        <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control" placeholder="E-mail" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" CssClass="form-control" placeholder="Password" />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" CssClass="btn btn-primary" OnClick="btnSignIn_Click" />
    </form>
</body>
</html>
