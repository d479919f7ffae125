<%@ Control Language="C#" AutoEventWireup="true" CodeFile="canvas.ascx.cs" Inherits="controls_admin_canvas" %>
<h2>Pages</h2>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
    <asp:Label ID="lblResult" runat="server" />
</asp:Panel>

<asp:Panel ID="pnlCanvasList" runat="server">
    <asp:Button ID="btnNewCanvas" runat="server" Text="New Page" CssClass="btn btn-primary" OnClick="btnNewCanvas_Click" />
    <asp:Repeater ID="rptCanvasPages" runat="server" OnItemDataBound="rptCanvasPages_ItemDataBound">
        <HeaderTemplate><table class="table"><tr><th>Page</th><th>Name</th><th>Sequence</th><th>Children</th><th></th></tr></HeaderTemplate>
        <ItemTemplate>
            <tr>
                <td><%# Eval("display") %></td>
                <td><%# Eval("name") %></td>
                <td><%# Eval("sequence") %></td>
                <td>
                    <asp:LinkButton ID="lnkParent" runat="server" Text="Parent" CommandArgument='<%# Eval("parentId") %>' OnClick="lnkParent_Click" />
                    <asp:LinkButton ID="lnkChildren" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkChildren_Click" />
                </td>
                <td>
                    <asp:LinkButton ID="lnkEdit" runat="server" Text="Edit" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" />
                    <asp:LinkButton ID="lnkRemove" runat="server" Text="Delete" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" OnClientClick="return confirm('Delete this page?');" />
                </td>
            </tr>
        </ItemTemplate>
        <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
</asp:Panel>

<asp:Panel ID="pnlCanvasPage" runat="server" Visible="false">
    <label>Name</label> <input id="txtName" runat="server" type="text" class="form-control" />
    <label>Parent</label> <asp:DropDownList ID="ddParent" runat="server" CssClass="form-control" />
    <label>Sequence</label> <asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" />
    <label>Description</label> <textarea id="txtDescription" runat="server" class="form-control"></textarea>
    <label>Summary</label> <textarea id="txtSummary" runat="server" class="form-control"></textarea>
    <asp:CheckBox ID="chkSummary" runat="server" Text="Show summary" />
    <label>External path</label> <input id="txtExternal" runat="server" type="text" class="form-control" />
    <asp:CheckBox ID="chkIsExternal" runat="server" Text="External" />
    <asp:CheckBox ID="chkVisible" runat="server" Text="Visible" />
    <asp:CheckBox ID="chkVisibleFooter" runat="server" Text="Visible in footer" />
    <asp:CheckBox ID="chkIsComposite" runat="server" Text="Composite" />
    <asp:CheckBox ID="chkIsDefaultToForm" runat="server" Text="Default to form" />
    <asp:CheckBox ID="chkIsRightAligned" runat="server" Text="Right aligned" />
    <asp:CheckBox ID="chkIsAccessible" runat="server" Text="Accessible" />
    <asp:CheckBox ID="chklPanelShown" runat="server" Text="Panel shown" />
    <asp:CheckBox ID="chkSecure" runat="server" Text="Secure landing page" />
    <asp:CheckBox ID="chkHideNav" runat="server" Text="Hide navigation" />
    <label>SEO title</label> <input id="txtSeoTitle" runat="server" type="text" class="form-control" />
    <label>SEO keywords</label> <input id="txtSeoKeywords" runat="server" type="text" class="form-control" />
    <label>SEO description</label> <textarea id="txtSeoDescription" runat="server" class="form-control"></textarea>
    <label>Analytics code</label> <textarea id="txtAnalyticsCode" runat="server" class="form-control"></textarea>

    <label>Module</label>
    <asp:DropDownList ID="ddCanvasType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCanvasType_SelectedIndexChanged" />
    <asp:Panel ID="pnlSelectContentPage" runat="server" Visible="false">
        <label>Content</label> <asp:DropDownList ID="ddContentPages" runat="server" CssClass="form-control" />
    </asp:Panel>
    <asp:Panel ID="pnlSelectSurface" runat="server" Visible="false">
        <label>Surface app</label> <asp:DropDownList ID="ddSurfaceApps" runat="server" CssClass="form-control" />
    </asp:Panel>
    <asp:Panel ID="pnlSelectReport" runat="server" Visible="false">
        <label>Report</label> <asp:DropDownList ID="ddReports" runat="server" CssClass="form-control" />
    </asp:Panel>
    <asp:Panel ID="pnlSelectPageTemplate" runat="server" Visible="false">
        <label>Page template</label> <asp:DropDownList ID="ddPageTemplates" runat="server" CssClass="form-control" />
    </asp:Panel>
    <asp:Panel ID="pnlManageExplorerConfig" runat="server" Visible="false">
        <asp:Button ID="btnManageExplorerConfig" runat="server" Text="File explorer settings" CssClass="btn btn-default" OnClick="btnManageExplorerConfig_Click" />
    </asp:Panel>
    <label>Promotion</label> <asp:DropDownList ID="ddPromotions" runat="server" CssClass="form-control" />

    <label>User types</label> <asp:ListBox ID="lstUserTypes" runat="server" SelectionMode="Multiple" CssClass="form-control" />
    <label>Custom users</label> <asp:ListBox ID="lstCustomUsers" runat="server" SelectionMode="Multiple" CssClass="form-control" />

    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>

<div class="modal fade" id="modExplorerConfig" tabindex="-1" role="dialog">
    <div class="modal-dialog" role="document">
        <div class="modal-content">
            <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title">File explorer settings</h4></div>
            <div class="modal-body">
                <asp:UpdatePanel ID="upExplorerConfig" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <label>View role</label> <asp:DropDownList ID="ddExConfigViewRole" runat="server" CssClass="form-control" />
                        <label>Add role</label> <asp:DropDownList ID="ddExConfigAddRole" runat="server" CssClass="form-control" />
                        <label>Delete role</label> <asp:DropDownList ID="ddExConfigDeleteRole" runat="server" CssClass="form-control" />
                        <label>Max file size</label> <asp:TextBox ID="txtExConfigMaxFileSize" runat="server" CssClass="form-control" />
                        <asp:CheckBox ID="chkExConfigAllowPaging" runat="server" Text="Allow paging" />
                        <label>Page size</label> <asp:TextBox ID="txtExConfigPageSize" runat="server" CssClass="form-control" />
                        <asp:Button ID="btnSaveExplorerConfig" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSaveExplorerConfig_Click" />
                    </ContentTemplate>
                </asp:UpdatePanel>
            </div>
        </div>
    </div>
</div>
