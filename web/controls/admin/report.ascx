<%@ Control Language="C#" AutoEventWireup="true" CodeFile="report.ascx.cs" Inherits="controls_admin_report" %>
<%-- New Report posts back in full: it updates upReportFields, which is not on the page while the report form is hidden.
     The field buttons also refresh upReport: Mono leaves a nested panel out of an async reply that refreshes only it. --%>
<asp:UpdatePanel ID="upReport" runat="server" UpdateMode="Conditional">
    <Triggers>
        <asp:PostBackTrigger ControlID="btnNewReport" />
        <asp:AsyncPostBackTrigger ControlID="btnNewField" />
        <asp:AsyncPostBackTrigger ControlID="rptReportFields" />
    </Triggers>
    <ContentTemplate>
        <asp:Panel ID="pnlReportBuilder" runat="server">
            <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
                <asp:Label ID="lblResult" runat="server" />
            </asp:Panel>
            <asp:Panel ID="pnlReportList" runat="server">
                <asp:Button ID="btnNewReport" runat="server" Text="New Report" CssClass="btn btn-primary" OnClick="btnNewReport_Click" />
                <table class="table">
                    <asp:Repeater ID="rptReportList" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("display") %></td>
                                <td><%# Eval("name") %></td>
                                <td>
                                    <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" Text="Edit" />
                                    <asp:LinkButton ID="lnkRunReport" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRunReport_Click" Text="Run" />
                                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" Text="Delete" OnClientClick="return confirm('Delete this report?');" />
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </table>
            </asp:Panel>
            <asp:Panel ID="pnlReportForm" runat="server" Visible="false">
                <label>Name</label> <input id="txtReportName" runat="server" type="text" class="form-control" />
                <label>Display</label> <input id="txtReportDisplay" runat="server" type="text" class="form-control" />
                <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
                <asp:CheckBox ID="chkPublic" runat="server" Text="Public" />
                <asp:CheckBox ID="chkAllowAggregates" runat="server" Text="Allow aggregates" />
                <label>Main source</label>
                <asp:DropDownList ID="ddSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddSurface_SelectedIndexChanged" />
                <label>Linked sources</label>
                <asp:ListBox ID="lstSecondarySources" runat="server" CssClass="form-control" SelectionMode="Multiple" AutoPostBack="true" OnSelectedIndexChanged="lstSecondarySources_SelectedIndexChanged" />
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
                <asp:Button ID="btnPreview" runat="server" Text="Preview" CssClass="btn btn-default" OnClick="btnPreview_Click" />
                <asp:UpdatePanel ID="upReportFields" runat="server" UpdateMode="Conditional">
                    <ContentTemplate>
                        <asp:Panel ID="pnlResultReportField" runat="server" Visible="false" CssClass="alert alert-info">
                            <asp:Label ID="lblResultReportField" runat="server" />
                        </asp:Panel>
                        <asp:Panel ID="pnlReportFieldList" runat="server">
                            <asp:Button ID="btnNewField" runat="server" Text="New Field" CssClass="btn btn-primary" OnClick="btnNewField_Click" />
                            <table class="table">
                                <asp:Repeater ID="rptReportFields" runat="server" OnItemDataBound="rptReportFields_ItemDataBound">
                                    <ItemTemplate>
                                        <tr>
                                            <td><%# Eval("sequence") %></td>
                                            <td><%# Eval("reportFieldName") %></td>
                                            <td><%# Eval("reportFieldDisplay") %></td>
                                            <td><asp:Label ID="lblFieldType" runat="server" Text='<%# Eval("reportFieldTypeId") %>' /></td>
                                            <td>
                                                <asp:LinkButton ID="lnkEditField" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEditField_Click" Text="Edit" />
                                                <asp:LinkButton ID="lnkRemoveField" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemoveField_Click" Text="Delete" OnClientClick="return confirm('Delete this field?');" />
                                            </td>
                                        </tr>
                                    </ItemTemplate>
                                </asp:Repeater>
                            </table>
                        </asp:Panel>
                        <asp:Panel ID="pnlReportFieldForm" runat="server" Visible="false">
                            <label>Field name</label> <input id="txtFieldName" runat="server" type="text" class="form-control" />
                            <label>Display</label> <asp:TextBox ID="txtFieldDisplay" runat="server" CssClass="form-control" />
                            <label>Sequence</label> <input id="txtSequence" runat="server" type="text" class="form-control" />
                            <label>Source field</label> <asp:DropDownList ID="ddSurfaceField" runat="server" CssClass="form-control" />
                            <label>Aggregation</label> <asp:DropDownList ID="ddFieldAggregation" runat="server" CssClass="form-control" />
                            <asp:CheckBox ID="chkFieldActive" runat="server" Text="Active" />
                            <asp:CheckBox ID="chkFieldFilter" runat="server" Text="Filter" />
                            <asp:CheckBox ID="chkFieldGrouped" runat="server" Text="Grouped" />
                            <asp:Button ID="btnSaveReportField" runat="server" Text="Save Field" CssClass="btn btn-primary" OnClick="btnSaveReportField_Click" />
                            <asp:Button ID="btnCancelReportField" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancelReportField_Click" />
                        </asp:Panel>
                    </ContentTemplate>
                </asp:UpdatePanel>
            </asp:Panel>
        </asp:Panel>
        <asp:Panel ID="pnlReportContainer" runat="server" Visible="false">
            <asp:Button ID="btnBackToBuilder" runat="server" Text="Back" CssClass="btn btn-default" OnClick="btnBackToBuilder_Click" />
            <asp:PlaceHolder ID="plcReportContainer" runat="server" />
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
