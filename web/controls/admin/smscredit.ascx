<%@ Control Language="C#" AutoEventWireup="true" CodeFile="smscredit.ascx.cs" Inherits="controls_admin_smscredit" %>
<h2>SMS Credits</h2>
<asp:UpdatePanel ID="upSMSCredits" runat="server" UpdateMode="Conditional">
<ContentTemplate>
    <h4><asp:Label ID="lblGlobal" runat="server" /></h4>
    <table class="table table-striped">
        <tr><th>Customer</th><th>Current</th><th>Allocated</th><th>Available</th><th>Threshold</th><th></th></tr>
        <asp:Repeater ID="rptSMSCredits" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("customerCode") %></td>
                    <td><%# Eval("currentBalance") %></td>
                    <td><%# Eval("allocatedBalance") %></td>
                    <td><%# Eval("availableBalance") %></td>
                    <td><%# Eval("threshold") %></td>
                    <td>
                        <asp:LinkButton ID="lnkLoad" runat="server" CommandArgument='<%# Eval("customerCode") %>' OnClick="lnkLoad_Click">load credits</asp:LinkButton>
                        <asp:LinkButton ID="lnkHistory" runat="server" CommandArgument='<%# Eval("customerCode") %>' OnClick="lnkHistory_Click">history</asp:LinkButton>
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</ContentTemplate>
</asp:UpdatePanel>
<div class="modal fade" id="modLoad" tabindex="-1" role="dialog">
  <div class="modal-dialog" role="document"><div class="modal-content">
    <asp:UpdatePanel ID="upLoad" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <div class="modal-header"><h4 class="modal-title"><asp:Label ID="lblLoadTitle" runat="server" /></h4></div>
        <div class="modal-body">
            <p>Current balance: <asp:Label ID="lblCurrentBalance" runat="server" /></p>
            <div class="form-group"><label>Threshold</label> <asp:TextBox ID="txtThreshold" runat="server" CssClass="form-control" />
                <asp:LinkButton ID="lnkUpdate" runat="server" OnClick="lnkUpdate_Click">update threshold</asp:LinkButton></div>
            <div class="form-group"><label>Number of credits</label> <asp:TextBox ID="txtNumberOfCredits" runat="server" CssClass="form-control" /></div>
            <div class="form-group"><label>Reference</label> <asp:TextBox ID="txtReference" runat="server" CssClass="form-control" /></div>
        </div>
        <div class="modal-footer">
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" OnClientClick="$('#modLoad').modal('hide');" />
        </div>
    </ContentTemplate>
    </asp:UpdatePanel>
  </div></div>
</div>
<div class="modal fade" id="modLog" tabindex="-1" role="dialog">
  <div class="modal-dialog" role="document"><div class="modal-content">
    <asp:UpdatePanel ID="upLog" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
        <div class="modal-header"><h4 class="modal-title"><asp:Label ID="lblLogTitle" runat="server" /></h4></div>
        <div class="modal-body">
            <table class="table">
                <tr><th>Date</th><th>Type</th><th>Qty</th><th>Reference</th><th>User</th></tr>
                <asp:Repeater ID="rptLog" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Eval("transactionDate", "{0:yyyy-MM-dd HH:mm}") %></td><td><%# Eval("type") %></td><td><%# Eval("qty") %></td><td><%# Eval("reference") %></td><td><%# Eval("user") %></td></tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </div>
        <div class="modal-footer"><button type="button" class="btn btn-default" data-dismiss="modal">Close</button></div>
    </ContentTemplate>
    </asp:UpdatePanel>
  </div></div>
</div>
