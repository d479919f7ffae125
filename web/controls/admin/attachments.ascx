<%@ Control Language="C#" AutoEventWireup="true" CodeFile="attachments.ascx.cs" Inherits="controls_admin_attachments" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%-- The code lists files as Font Awesome 4 icons. --%>
<link rel="stylesheet" href="/lib/font-awesome/css/font-awesome.min.css" />
<div id="divPanelPrimary" runat="server" class="panel panel-primary">
    <div id="divPanelHeading" runat="server" class="panel-heading">
        <asp:Label ID="lblAttachmentsFor" runat="server" Text="Attachments for " /><asp:Label ID="lblEntityName" runat="server" />
    </div>
    <div id="divPanelBody" runat="server" class="panel-body">
        <div id="disclaimer" runat="server" visible="false" class="alert alert-info">These files are shared as they were provided.</div>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-success">
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
        <asp:Panel ID="pnlAttachmentList" runat="server">
            <asp:Button ID="btnNewAttachment" runat="server" Text="New Attachment" CssClass="btn btn-primary" OnClick="btnNewAttachment_Click" />
            <asp:Button ID="btnBackToNotes" runat="server" Text="Back to Notes" CssClass="btn btn-default" OnClick="btnBackToNotes_Click" />
            <table class="table">
                <asp:Repeater ID="rptAttachments" runat="server" OnItemDataBound="rptAttachments_ItemDataBound" OnItemCreated="rptAttachments_ItemCreated">
                    <ItemTemplate>
                        <tr>
                            <td><div id="divAttachmentLink" runat="server"></div></td>
                            <td><%# HttpUtility.HtmlEncode(Eval("display")) %></td>
                            <td><%# Eval("dateSaved") %></td>
                            <td>
                                <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click" Text="Edit" />
                                <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click" Text="Remove" OnClientClick="return confirm('Remove this attachment?');" />
                            </td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </asp:Panel>
        <asp:Panel ID="pnlAttachmentPage" runat="server" Visible="false">
            <asp:Panel ID="pnlCurrent" runat="server" Visible="false">
                Current file: <asp:Label ID="lblCurrentFile" runat="server" />
                <asp:LinkButton ID="lnkPrviewDocument" runat="server" Text="Preview" OnClick="lnkPrviewDocument_Click" />
                <asp:Image ID="imgAttachmentPreview" runat="server" Visible="false" />
            </asp:Panel>
            <asp:DropDownList ID="ddAttachmentType" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="ddAttachmentType_SelectedIndexChanged" />
            <label>Image</label>
            <telerik:RadAsyncUpload ID="radImageUpload" runat="server" AllowedFileExtensions="jpg,jpeg,png,gif" OnFileUploaded="radImageUpload_FileUploaded" />
            <label>Document</label>
            <telerik:RadAsyncUpload ID="radDocUpload" runat="server" AllowedFileExtensions="doc,docx,xls,xlsx,ppt,pptx,pdf,zip,txt" OnFileUploaded="radDocUpload_FileUploaded" />
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-info" OnClick="btnSave_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
        </asp:Panel>
    </div>
</div>
<div class="modal fade" id="image-preview" tabindex="-1" role="dialog">
    <div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button><h4 class="modal-title"></h4></div>
        <div class="modal-body"><img class="img-responsive" src="" alt="" /><p class="caption"></p></div>
    </div></div>
</div>
<script type="text/javascript">
    $(document).on('click', 'a.palette-preview', function () {
        var m = $('#image-preview');
        m.find('.modal-title').text($(this).data('title'));
        m.find('.caption').text($(this).data('caption'));
        m.find('img').attr('src', $(this).data('image'));
    });
</script>
