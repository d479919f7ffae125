<%@ Control Language="C#" AutoEventWireup="true" Src="admin_users.ascx.cs" Inherits="controls_admin_users" %>
<asp:UpdatePanel ID="upUsers" runat="server" UpdateMode="Conditional">
<ContentTemplate>
<h2>Users</h2>
<asp:Panel ID="pnlUserList" runat="server">
    <asp:LinkButton ID="btnNewUser" runat="server" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewUser_Click">New User</asp:LinkButton>
    <table class="table table-striped">
        <tr><th>Name</th><th>Surname</th><th>Email</th><th>Type</th><th>Customer</th><th>Active</th><th></th></tr>
        <asp:Repeater ID="rptUsers" runat="server" OnItemDataBound="rptUsers_ItemDataBound">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("name") %></td>
                    <td><%# Eval("surname") %></td>
                    <td><%# Eval("email") %></td>
                    <td><asp:Label ID="lblUserType" runat="server" Text='<%# Eval("userType") %>' /></td>
                    <td><%# Eval("customerCode") %></td>
                    <td><%# Eval("isActive") %></td>
                    <td>
                        <asp:LinkButton ID="lnkEdit" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">edit</asp:LinkButton>
                        <asp:LinkButton ID="lnkRemove" runat="server" CausesValidation="false" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" OnClientClick="return confirm('Delete this user?');">delete</asp:LinkButton>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Panel>
<asp:ValidationSummary ID="ValidationSummary6" runat="server" CssClass="text-danger" />
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
    <asp:Label ID="lblResult" runat="server" />
</asp:Panel>
<asp:Panel ID="pnlUserPage" runat="server" Visible="false">
    <div class="form-group"><label>Customer</label> <asp:DropDownList ID="ddCustomer" runat="server" CssClass="form-control" /></div>
    <div class="form-group"><label>User type</label> <asp:DropDownList ID="ddUserType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddUserType_SelectedIndexChanged" /></div>
    <div id="divMimic" runat="server" visible="false" class="form-group"><label>Mimic user type</label> <asp:DropDownList ID="ddMimicUser" runat="server" CssClass="form-control" /></div>
    <div class="form-group"><label>Name</label> <input type="text" id="txtName" runat="server" class="form-control" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtName" ErrorMessage="Name is required" Display="None" /></div>
    <div class="form-group"><label>Surname</label> <input type="text" id="txtSurname" runat="server" class="form-control" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txtSurname" ErrorMessage="Surname is required" Display="None" /></div>
    <div class="form-group"><label>Email</label> <input type="text" id="txtEmail" runat="server" class="form-control" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="txtEmail" ErrorMessage="Email is required" Display="None" />
        <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtEmail" ErrorMessage="Email is not valid" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></div>
    <div class="form-group"><label>Tel</label> <input type="text" id="txtTel" runat="server" class="form-control" /></div>
    <div class="form-group"><label>ID number</label> <input type="text" id="txtIDNumber" runat="server" class="form-control" /></div>
    <div class="form-group"><label>Birth date (dd/MM/yyyy)</label> <asp:TextBox ID="txbBirthDate" runat="server" CssClass="form-control" />
        <asp:RegularExpressionValidator ID="regEndDate" runat="server" ControlToValidate="txbBirthDate" ErrorMessage="Birth date must be dd/MM/yyyy" Display="None" ValidationExpression="\d{2}/\d{2}/\d{4}" /></div>
    <div class="form-group"><asp:CheckBox ID="chkTerms" runat="server" Text="Terms accepted" /></div>
    <div class="form-group"><asp:CheckBox ID="chkActive" runat="server" Text="Active" /></div>
    <div class="form-group"><asp:CheckBox ID="chkReset" runat="server" Text="Reset password and send welcome email" /></div>
    <asp:UpdatePanel ID="upSetup" runat="server" UpdateMode="Conditional"><ContentTemplate>
        <div class="form-group"><asp:CheckBox ID="chkIsSetup" runat="server" Text="Setup rights" /></div>
    </ContentTemplate></asp:UpdatePanel>
    <div class="form-group"><label>Physical address</label> <textarea id="txtPhysical" runat="server" class="form-control"></textarea></div>
    <div class="form-group"><label>Postal address</label> <textarea id="txtPostal" runat="server" class="form-control"></textarea></div>
    <div class="form-group"><label>Company</label> <input type="text" id="txtCompanyName" runat="server" class="form-control" /></div>
    <div class="form-group"><label>Company address</label> <textarea id="txtCompanyAddress" runat="server" class="form-control"></textarea></div>
    <div class="form-group"><label>VAT number</label> <input type="text" id="txtVATNumber" runat="server" class="form-control" /></div>
    <asp:UpdatePanel ID="upModules" runat="server" UpdateMode="Conditional"><ContentTemplate>
        <div id="divModules" runat="server" class="form-group"><label>Modules</label>
            <asp:ListBox ID="lstModules" runat="server" SelectionMode="Multiple" CssClass="form-control" Rows="8" /></div>
    </ContentTemplate></asp:UpdatePanel>
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
