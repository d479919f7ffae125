<%@ Control Language="C#" AutoEventWireup="true" CodeFile="surfaceLookups.ascx.cs" Inherits="controls_admin_surfaceLookups" %>
<asp:UpdatePanel ID="upLookup" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h4>Picklists</h4>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
        <asp:Panel ID="pnlPicklistItems" runat="server">
            <asp:DropDownList ID="ddCategorySelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddCategorySelect_SelectedIndexChanged" />
            <asp:LinkButton ID="btnManageCategories" runat="server" Text="categories" OnClick="btnManageCategories_Click" />
            <asp:LinkButton ID="btnNewPicklist" runat="server" Text="new item" OnClick="btnNewPicklist_Click" />
            <table class="table table-condensed">
                <tr><th>Display</th><th>Code</th><th>Sequence</th><th>Active</th><th></th></tr>
                <asp:Repeater ID="rptPicklist" runat="server">
                    <ItemTemplate>
                        <tr>
                            <td><%# Eval("display") %></td>
                            <td><%# Eval("customCode") %></td>
                            <td><%# Eval("sequence") %></td>
                            <td><%# Eval("isActive") %></td>
                            <td>
                                <asp:LinkButton ID="lnkEdit" runat="server" Text="edit" OnClick="lnkEdit_Click" CommandArgument='<%# Eval("recId") %>' />
                                <asp:LinkButton ID="lnkRemove" runat="server" Text="delete" OnClick="lnkRemove_Click" CommandArgument='<%# Eval("recId") %>' />
                            </td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlPicklist" runat="server" Visible="false">
            <label>Category</label>
            <asp:DropDownList ID="ddCategory" runat="server" CssClass="form-control" />
            <label>Display</label>
            <input id="txtDisplay" runat="server" type="text" class="form-control" />
            <label>Custom code</label>
            <input id="txtCustonCode" runat="server" type="text" class="form-control" />
            <label>Sequence</label>
            <asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" />
            <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
            <asp:CheckBox ID="chkWantsReason" runat="server" Text="Wants reason" />
            <div>
                <asp:LinkButton ID="btnSave" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSave_Click" />
                <asp:LinkButton ID="btnCancel" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancel_Click" />
            </div>
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
