<%@ Control Language="C#" AutoEventWireup="true" CodeFile="surfaceGrids.ascx.cs" Inherits="controls_admin_surfaceGrids" %>
<asp:UpdatePanel ID="upGrids" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <h4>Grid Options</h4>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
        <table class="table table-condensed">
            <tr><th>Field</th><th>Show in grid</th><th>Grid sequence</th></tr>
            <asp:Repeater ID="rptGridFields" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><asp:HiddenField ID="hdnFieldId" runat="server" Value='<%# Eval("recId") %>' /><%# Eval("surfaceFieldName") %></td>
                        <td><asp:CheckBox ID="chkIsGrid" runat="server" Checked='<%# Eval("isGrid") %>' /></td>
                        <td><asp:TextBox ID="txtGridSequence" runat="server" Text='<%# Eval("gridSequence") %>' /></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
        <asp:LinkButton ID="btnSaveGrid" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSaveGrid_Click" />
    </ContentTemplate>
</asp:UpdatePanel>
