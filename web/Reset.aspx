<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="framework_library" %>
<%@ Import Namespace="framework_business" %>
<!DOCTYPE html>
<script runat="server">
    //Sets the password of the user whose reset code the welcome mail's link carries (encrypted with the reset key)
    protected void btnSetPassword_Click(object sender, EventArgs e)
    {
        try
        {
            encryption enc = new encryption("RESET_KEY_PLACEHOLDER");
            foreach (oUser _User in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isReset", "1", "", "pal_", true))
            {
                if (_User.resetCode != "" && enc.encryptValue(_User.resetCode) == Request.QueryString["code"])
                {
                    if (txtPassword.Text == "" || txtPassword.Text != txtConfirm.Text)
                    {
                        lblResult.Text = "Please enter the same password twice";
                        return;
                    }
                    _User.password = new encryption("PASSWORD_KEY_PLACEHOLDER").encryptValue(txtPassword.Text);
                    _User.isReset = false;
                    _User.resetCode = "";
                    _User.dateUpdated = DateTime.Now;
                    xData.UpdateTyped("recId", _User.recId.ToString(), typeof(oUser), _User, "pal_", true);
                    lblResult.Text = "Your password was set. <a href=\"/admin\">Sign in</a>";
                    return;
                }
            }
            lblResult.Text = "This link is not valid or was already used";
        }
        catch (Exception ex)
        {
            exception.HandleException("Reset:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
</script>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Set your password</title>
    <link rel="stylesheet" href="/lib/bootstrap/css/bootstrap.min.css" />
</head>
<body>
    <form id="form1" runat="server" class="container" style="max-width:360px;margin-top:60px">
        <h2>Set your password</h2>
        <asp:Label ID="lblResult" runat="server" CssClass="text-danger" />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" CssClass="form-control" placeholder="New password" />
        <asp:TextBox ID="txtConfirm" runat="server" TextMode="Password" CssClass="form-control" placeholder="New password again" />
        <asp:Button ID="btnSetPassword" runat="server" Text="Set password" CssClass="btn btn-primary" OnClick="btnSetPassword_Click" />
    </form>
</body>
</html>
