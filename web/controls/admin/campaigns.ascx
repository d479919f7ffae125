<%@ Control Language="C#" AutoEventWireup="true" Src="campaigns.ascx.cs" Inherits="controls_admin_campaigns" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<ul class="nav nav-tabs">
    <li id="li_fTemplates" runat="server" class="active"><a href="#tabCampaigns" data-toggle="tab"><asp:Label ID="lbl_fTemplates" runat="server" Text="Campaigns" /></a></li>
    <li id="li_fCommunicationsLog" runat="server"><a href="#tabLog" data-toggle="tab"><asp:Label ID="lbl_fCommunicationsLog" runat="server" Text="Communications Log" /></a></li>
</ul>
<div class="tab-content">
<div class="tab-pane active" id="tabCampaigns">
<asp:UpdatePanel ID="upCampaigns" runat="server" UpdateMode="Conditional">
<ContentTemplate>
    <h3><asp:Label ID="lblControlSubTitle" runat="server" Text="Campaigns" /></h3>
    <asp:Panel ID="pnlCampaignList" runat="server">
        <asp:LinkButton ID="btnNewCampaign" runat="server" CssClass="btn btn-primary" Text="New Campaign" OnClick="btnNewCampaign_Click" CausesValidation="false" />
        <asp:LinkButton ID="btnSendMessage" runat="server" CssClass="btn btn-default" Text="Send Message" OnClick="btnSendMessage_Click" CausesValidation="false" />
        <asp:LinkButton ID="btnAddTemplate" runat="server" CssClass="btn btn-default" Text="Add Template" CausesValidation="false" Visible="false" />
        <p>SMS credits: total <asp:Label ID="lblTotalCredits" runat="server" />, allocated <asp:Label ID="lblTotalAllocated" runat="server" />, available <asp:Label ID="lblTotalAvailable" runat="server" /></p>
        <table class="table">
            <thead><tr><th>Title</th><th>Type</th><th>Message</th><th>Interval</th><th>Next send</th><th>Last sent</th><th>Draft</th><th>Recipients</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="rptCampaigns" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("campaignTitle") %></td><td><%# Eval("campaignType") %></td><td><%# Eval("messageType") %></td><td><%# Eval("interval") %></td>
                        <td><%# Eval("nextSend", "{0:dd/MM/yyyy HH:mm}") %></td><td><%# Eval("lastSent", "{0:dd/MM/yyyy HH:mm}") %></td><td><%# Eval("isDraft") %></td><td><%# Eval("recipients") %></td>
                        <td>
                            <asp:LinkButton ID="lnkEdit" runat="server" Text="edit" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" CausesValidation="false" />
                            <asp:LinkButton ID="lnkClone" runat="server" Text="clone" CommandArgument='<%# Eval("recId") %>' OnClick="lnkClone_Click" CausesValidation="false" />
                            <asp:LinkButton ID="lnkRecipientList" runat="server" Text="recipients" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRecipientList_Click" CausesValidation="false" />
                            <asp:LinkButton ID="lnkRemove" runat="server" Text="delete" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" CausesValidation="false" OnClientClick="return confirm('Delete this campaign?');" />
                        </td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </asp:Panel>
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="campaign" CssClass="text-danger" />
    <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
        <asp:Label ID="lblResult" runat="server" />
    </asp:Panel>
    <asp:Panel ID="pnlCampaignPage" runat="server" Visible="false">
        <div class="form-group">
            <label>Title</label>
            <input id="txtTitle" runat="server" type="text" class="form-control" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtTitle" ErrorMessage="Please enter a title." Display="Dynamic" ValidationGroup="campaign" />
        </div>
        <div class="form-group">
            <label>Campaign type</label>
            <asp:DropDownList ID="ddCampaignType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddCampaignType_SelectedIndexChanged" />
        </div>
        <div class="form-group">
            <label>Message type</label>
            <asp:DropDownList ID="ddMessageType" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddMessageType_SelectedIndexChanged">
                <asp:ListItem Value="0" Text="select..." />
                <asp:ListItem Value="1" Text="Email" />
                <asp:ListItem Value="2" Text="SMS" />
            </asp:DropDownList>
        </div>
        <div id="divCurrentState" runat="server" class="form-group">
            <label>State</label> <asp:Label ID="lblCurrentState" runat="server" />
        </div>
        <div class="form-group">
            <label>Interval</label>
            <asp:DropDownList ID="ddInterval" runat="server" CssClass="form-control" />
        </div>
        <div id="divDateTime" runat="server" class="form-group">
            <label>Start date (dd/mm/yyyy) and time (hh:mm)</label>
            <asp:TextBox ID="txbStartDate" runat="server" CssClass="form-control" />
            <asp:RegularExpressionValidator ID="regStartDate" runat="server" ControlToValidate="txbStartDate" ValidationExpression="^\d{2}/\d{2}/\d{4}$" ErrorMessage="Please enter the date as dd/mm/yyyy." Display="Dynamic" ValidationGroup="campaign" />
            <asp:TextBox ID="txbTime" runat="server" CssClass="form-control" />
        </div>
        <div class="form-group"><asp:CheckBox ID="chkActive" runat="server" Text="Active" /></div>
        <div id="divRecipients" runat="server" class="form-group">
            <asp:LinkButton ID="lnkRecipients" runat="server" Text="Recipients" OnClick="lnkRecipients_Click" CausesValidation="false" />
            <asp:Label ID="lblRecipientCount" runat="server" />
        </div>
        <asp:Panel ID="pnlEmailMessage" runat="server" Visible="false">
            <div class="form-group">
                <label>Email template</label>
                <asp:DropDownList ID="ddEmailTemplate" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddEmailTemplate_SelectedIndexChanged" />
            </div>
            <telerik:RadEditor ID="edEmailMessage" runat="server" />
            <div class="form-group">
                <label>Test email addresses</label>
                <input id="txtTestEmails" runat="server" type="text" class="form-control" />
                <asp:LinkButton ID="lnkSendEmailTest" runat="server" Text="Send test email" OnClick="lnkSendEmailTest_Click" CausesValidation="false" />
                <asp:Label ID="lblResultEmailTest" runat="server" Visible="false" />
            </div>
        </asp:Panel>
        <asp:Panel ID="pnlSMSMessage" runat="server" Visible="false">
            <div class="form-group">
                <label>SMS text</label>
                <textarea id="txbMessageSMS" runat="server" class="form-control" rows="4"></textarea>
            </div>
            <div class="form-group">
                <label>Test mobile numbers (comma separated)</label>
                <input id="txtMobileNumbers" runat="server" type="text" class="form-control" />
                <asp:LinkButton ID="lnkSendTextSMS" runat="server" Text="Send test SMS" OnClick="lnkSendTextSMS_Click" CausesValidation="false" />
                <asp:Label ID="lblResultSMSTest" runat="server" Visible="false" />
            </div>
        </asp:Panel>
        <asp:Button ID="btnSave" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSave_Click" ValidationGroup="campaign" />
        <asp:Button ID="btnDraft" runat="server" CssClass="btn btn-default" Text="Save as draft" OnClick="btnDraft_Click" ValidationGroup="campaign" />
        <asp:Button ID="btnCancel" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
    </asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</div>
<div class="tab-pane" id="tabLog">
<asp:UpdatePanel ID="upLog" runat="server">
<ContentTemplate>
    <asp:Panel ID="pnlLogList" runat="server">
        <table class="table">
            <thead><tr><th>Campaign</th><th>Message</th><th>Recipients</th><th>Last sent</th></tr></thead>
            <tbody>
            <asp:Repeater ID="rptLog" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><asp:LinkButton ID="lnkLogTitle" runat="server" Text='<%# Eval("campaignTitle") %>' CommandArgument='<%# Eval("campaignId") %>' OnClick="lnkLogTitle_Click" CausesValidation="false" /></td>
                        <td><%# Eval("messageType") %></td><td><%# Eval("recipients") %></td><td><%# Eval("lastSent", "{0:dd/MM/yyyy HH:mm}") %></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</div>
</div>

<div class="modal fade" id="modRecipient" tabindex="-1" role="dialog">
<div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
<button type="button" class="close" data-dismiss="modal">&times;</button>
<asp:UpdatePanel ID="upRecipient" runat="server" UpdateMode="Conditional">
<ContentTemplate>
    <h4><asp:Label ID="lblRecipientTitle" runat="server" Text="Recipients" /></h4>
    <div id="divRecipientsFilter" runat="server">
        <div class="form-group">
            <asp:Label ID="lblRecipientSource" runat="server" Text="Source" />
            <asp:DropDownList ID="ddRecipientSurface" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddRecipientSurface_SelectedIndexChanged" />
        </div>
        <div class="form-group">
            <asp:Label ID="lblRecipientNumber" runat="server" Text="Contact Number" />
            <asp:DropDownList ID="ddRecipientNumber" runat="server" CssClass="form-control" />
        </div>
        <div class="form-group">
            <asp:Label ID="lblRecipientName" runat="server" Text="Contact Name" />
            <asp:DropDownList ID="ddRecipientName" runat="server" CssClass="form-control" />
        </div>
        <div id="divFilterStandard" runat="server" class="form-group">
            <label>Filter</label>
            <asp:DropDownList ID="ddRecipientFilter" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddRecipientFilter_SelectedIndexChanged" />
            <asp:ListBox ID="lstRecipientFilterValue" runat="server" CssClass="form-control" SelectionMode="Multiple" />
        </div>
        <div id="divFilterPRINORA" runat="server" class="form-group" visible="false">
            <label>Schools</label>
            <asp:ListBox ID="lstRecipientFilterSchool" runat="server" CssClass="form-control" SelectionMode="Multiple" />
            <label>Intake years</label>
            <asp:ListBox ID="lstRecipientFilterIntakeYear" runat="server" CssClass="form-control" SelectionMode="Multiple" />
        </div>
        <asp:Label ID="lblRecipientIncludedCount" runat="server" />
        <asp:Button ID="btnGenerate" runat="server" CssClass="btn btn-default" Text="Generate" OnClick="btnGenerate_Click" CausesValidation="false" />
        <asp:Button ID="btnRecipientSave" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnRecipientSave_Click" CausesValidation="false" Visible="false" />
    </div>
    <asp:GridView ID="grdRecipients" runat="server" AutoGenerateColumns="false" CssClass="table" OnPreRender="grdRecipients_PreRender" OnRowCreated="grdRecipients_RowCreated">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate><asp:LinkButton ID="lnkIncludeAll" runat="server" Text="include all" OnClick="lnkIncludeAll_Click" CausesValidation="false" /></HeaderTemplate>
                <ItemTemplate><asp:CheckBox ID="chkIncluded" runat="server" AutoPostBack="true" OnCheckedChanged="chkIncluded_CheckedChanged" Checked='<%# Convert.ToBoolean(Eval("isIncluded")) %>' /><asp:Label ID="lblId" runat="server" Text='<%# Eval("recId") %>' style="display:none" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Name">
                <ItemTemplate><asp:Label ID="lblName" runat="server" Text='<%# Eval("recipientName") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Number / email">
                <ItemTemplate><asp:Label ID="lblNumber" runat="server" Text='<%# Eval("recipientNumber") %>' /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</ContentTemplate>
</asp:UpdatePanel>
</div></div></div>
</div>

<div class="modal fade" id="modMessage" tabindex="-1" role="dialog">
<div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
<button type="button" class="close" data-dismiss="modal">&times;</button>
<asp:UpdatePanel ID="upLogMessage" runat="server" UpdateMode="Conditional">
<ContentTemplate>
    <h4><asp:Label ID="lblLogTitle" runat="server" /></h4>
    <asp:Label ID="lblMessageSent" runat="server" />
</ContentTemplate>
</asp:UpdatePanel>
</div></div></div>
</div>
