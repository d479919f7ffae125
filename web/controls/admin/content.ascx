<%@ Control Language="C#" AutoEventWireup="true" CodeFile="content.ascx.cs" Inherits="controls_admin_content" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<h2>Content</h2>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
    <asp:Label ID="lblResult" runat="server" />
</asp:Panel>
<asp:Panel ID="pnlContentList" runat="server">
    <asp:Button ID="btnNewContent" runat="server" Text="New Content" CssClass="btn btn-primary" OnClick="btnNewContent_Click" />
    <table class="table table-striped">
        <tr><th>Title</th><th>Sequence</th><th>Active</th><th></th></tr>
        <asp:Repeater ID="rptContentPages" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("title") %></td>
                    <td><%# Eval("sequence") %></td>
                    <td><%# Eval("isActive") %></td>
                    <td>
                        <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">edit</asp:LinkButton>
                        <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" OnClientClick="return confirm('Delete this content?');">delete</asp:LinkButton>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlContentPage" runat="server" Visible="false">
    <div class="form-group"><label>Title</label> <input type="text" id="txtTitle" runat="server" class="form-control" /></div>
    <div class="form-group"><asp:CheckBox ID="chkActive" runat="server" Text="Active" /></div>
    <div class="form-group"><label>Sequence</label> <asp:DropDownList ID="ddSequence" runat="server" CssClass="form-control" /></div>
    <div class="form-group"><label>Template</label> <asp:DropDownList ID="ddTemplates" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddTemplates_SelectedIndexChanged" /></div>
    <telerik:RadEditor ID="edContent" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
