<%@ Control Language="C#" AutoEventWireup="true" CodeFile="surfaceLookupCategories.ascx.cs" Inherits="controls_admin_surfaceLookupCategories" %>
<asp:UpdatePanel ID="upCategories" runat="server">
    <ContentTemplate>
        <h4>Picklist Categories</h4>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
        <table class="table table-condensed">
            <tr><th>Category</th><th>Active</th><th></th></tr>
            <asp:Repeater ID="rptCategories" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("lookupCategory") %></td>
                        <td><%# Eval("isActive") %></td>
                        <td><asp:LinkButton ID="lnkEditCategory" runat="server" Text="edit" OnClick="lnkEditCategory_Click" CommandArgument='<%# Eval("recId") %>' /></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
        <label>Category</label>
        <input id="txtCategory" runat="server" type="text" class="form-control" />
        <asp:CheckBox ID="chkCategoryActive" runat="server" Text="Active" Checked="true" />
        <asp:HiddenField ID="hdnCategoryId" runat="server" Value="0" />
        <div>
            <asp:LinkButton ID="btnSaveCategory" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSaveCategory_Click" />
            <asp:LinkButton ID="btnNewCategory" runat="server" CssClass="btn btn-default" Text="New" OnClick="btnNewCategory_Click" />
        </div>
    </ContentTemplate>
</asp:UpdatePanel>
