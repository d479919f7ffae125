<%@ Control Language="C#" AutoEventWireup="true" CodeFile="surface.ascx.cs" Inherits="controls_admin_surface" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="uc" TagName="surfaceField" Src="~/controls/admin/surfaceField.ascx" %>
<%@ Register TagPrefix="uc" TagName="surfaceLookups" Src="~/controls/admin/surfaceLookups.ascx" %>
<%@ Register TagPrefix="uc" TagName="surfaceGrids" Src="~/controls/admin/surfaceGrids.ascx" %>
<%@ Register TagPrefix="uc" TagName="surfaceLookupCategories" Src="~/controls/admin/surfaceLookupCategories.ascx" %>
<h2>Surface Apps</h2>
<%-- No UpdatePanel here sits inside another: Mono leaves a nested panel out of an async reply that refreshes only it.
     The list posts back in full, since the panels inside the hidden pnlSurfaceApp are not on the page yet. --%>
<asp:UpdatePanel ID="upResult" runat="server">
    <ContentTemplate>
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info">
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
    </ContentTemplate>
</asp:UpdatePanel>
<asp:Panel ID="pnlSurfaceList" runat="server">
    <asp:LinkButton ID="btnNewSurface" runat="server" CssClass="btn btn-primary" Text="New Surface App" OnClick="btnNewSurface_Click" />
    <asp:LinkButton ID="btnRecreateApps" runat="server" CssClass="btn btn-default" Text="Recreate all apps" OnClick="btnRecreateApps_Click" />
    <asp:LinkButton ID="btnRepublishApps" runat="server" CssClass="btn btn-default" Text="Re-publish all apps" OnClick="btnRepublishApps_Click" />
    <table class="table table-striped">
        <tr><th>Surface</th><th>Name</th><th>Active</th><th>Published</th><th></th></tr>
        <asp:Repeater ID="rptSurfaceList" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("surface") %></td>
                    <td><%# Eval("name") %></td>
                    <td><%# Eval("isActive") %></td>
                    <td><%# Eval("isPublished") %></td>
                    <td>
                        <asp:LinkButton ID="lnkEdit" runat="server" Text="edit" OnClick="lnkEdit_Click" CommandArgument='<%# Eval("recId") %>' />
                        <asp:LinkButton ID="lnkRemove" runat="server" Text="remove" OnClick="lnkRemove_Click" CommandArgument='<%# Eval("recId") %>' />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
    </table>
</asp:Panel>

<asp:Panel ID="pnlSurfaceApp" runat="server" Visible="false">
    <asp:UpdatePanel ID="upSurface" runat="server" UpdateMode="Conditional">
        <Triggers>
            <asp:PostBackTrigger ControlID="lnkExport" />
            <asp:PostBackTrigger ControlID="lnkExportTemplate" />
            <asp:PostBackTrigger ControlID="lnkUpload" />
            <asp:PostBackTrigger ControlID="btnCancel" />
        </Triggers>
        <ContentTemplate>
            <div class="form-group">
                <label>Title</label>
                <input id="txtSurface" runat="server" type="text" class="form-control" />
            </div>
            <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
            <asp:CheckBox ID="chkModal" runat="server" Text="Modal" />
            <asp:CheckBox ID="chkPublished" runat="server" Text="Published" />
            <asp:CheckBox ID="chkDefaultToForm" runat="server" Text="Default to form" />
            <asp:CheckBox ID="chkIsWizzard" runat="server" Text="Wizard" />
            <asp:CheckBox ID="chkIsDisableRequired" runat="server" Text="Disable required" />
            <asp:CheckBox ID="chkLinkUser" runat="server" Text="Link user" />
            <asp:CheckBox ID="chkCapitalize" runat="server" Text="Capitalize input" />
            <asp:CheckBox ID="chkCustomActionOnSave" runat="server" Text="Custom action on save" />
            <br />
            <asp:CheckBox ID="chkIsComparable" runat="server" Text="Comparable" AutoPostBack="true" OnCheckedChanged="chkIsComparable_CheckedChanged" />
            <div id="divColumnCount" runat="server" visible="false">
                <label>Column count</label>
                <asp:TextBox ID="txtColumnCount" runat="server" Text="0" CssClass="form-control" />
            </div>
            <asp:CheckBox ID="chkIsLinkedSurface" runat="server" Text="Linked surface" AutoPostBack="true" OnCheckedChanged="chkIsLinkedSurface_CheckedChanged" />
            <div id="divLinkedSurfaces" runat="server" visible="false">
                <asp:ListBox ID="lstLinkedSurfaces" runat="server" SelectionMode="Multiple" CssClass="form-control" />
                <asp:LinkButton ID="lnkLinkFilter" runat="server" Text="link filters" OnClick="lnkLinkFilter_Click" />
            </div>
            <div>
                <asp:LinkButton ID="btnSave" runat="server" CssClass="btn btn-primary" Text="Save" OnClick="btnSave_Click" />
                <asp:LinkButton ID="btnCancel" runat="server" CssClass="btn btn-default" Text="Cancel" OnClick="btnCancel_Click" />
                <asp:LinkButton ID="btnPublish" runat="server" CssClass="btn btn-success" Text="Publish" Visible="false" OnClick="btnPublish_Click" />
                <asp:CheckBox ID="chkRecreateCode" runat="server" Text="Recreate code" Visible="false" />
                <asp:LinkButton ID="lnkPreview" runat="server" Text="preview" OnClick="lnkPreview_Click" />
            </div>
            <div>
                <asp:LinkButton ID="lnkExportTemplate" runat="server" Text="export template" OnClick="lnkExportTemplate_Click" />
                <asp:LinkButton ID="lnkExport" runat="server" Text="export data" OnClick="lnkExport_Click" />
                <telerik:RadAsyncUpload ID="radDataUpload" runat="server" MaxFileInputsCount="1" AllowedFileExtensions="xlsx" OnFileUploaded="radDataUpload_FileUploaded" />
                <asp:LinkButton ID="lnkUpload" runat="server" Text="import" OnClick="lnkUpload_Click" />
                <asp:Panel ID="pnlResultExport" runat="server" Visible="false" CssClass="alert alert-info">
                    <asp:Label ID="lblResultExport" runat="server" />
                </asp:Panel>
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>

    <asp:UpdatePanel ID="upSurfaceFields" runat="server" UpdateMode="Conditional">
        <Triggers>
            <asp:PostBackTrigger ControlID="btnSaveSurfaceField" />
        </Triggers>
        <ContentTemplate>
            <asp:Panel ID="pnlSurfaceFields" runat="server">
                <asp:DropDownList ID="ddTabs" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddTabs_SelectedIndexChanged" />
                <asp:DropDownList ID="ddGroups" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddGroups_SelectedIndexChanged" />
                <asp:LinkButton ID="btnNewField" runat="server" Text="new field" OnClick="btnNewField_Click" />
                <asp:LinkButton ID="btnManagePicklists" runat="server" Text="picklists" OnClick="btnManagePicklists_Click" />
                <asp:LinkButton ID="btnLookCat" runat="server" Text="categories" OnClick="btnLookCat_Click" />
                <asp:Label ID="lblPipe" runat="server" Text=" | " />
                <asp:LinkButton ID="btnGrid" runat="server" Text="grid options" OnClick="btnGrid_Click" />
                <asp:Panel ID="pnlResultSurfaceField" runat="server" Visible="false" CssClass="alert alert-info">
                    <asp:Label ID="lblResultSurfaceField" runat="server" />
                </asp:Panel>
                <table class="table table-condensed">
                    <tr><th>Display</th><th>Name</th><th>Type</th><th>Sequence</th><th>Active</th><th></th></tr>
                    <asp:Repeater ID="rptSurfaceFields" runat="server" OnItemDataBound="rptSurfaceFields_ItemDataBound">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("surfaceFieldDisplay") %></td>
                                <td><%# Eval("surfaceFieldName") %></td>
                                <td><asp:Label ID="lblFieldType" runat="server" Text='<%# Eval("surfaceFieldTypeId") %>' /></td>
                                <td><%# Eval("sequence") %></td>
                                <td><%# Eval("isActive") %></td>
                                <td>
                                    <asp:LinkButton ID="lnkEditField" runat="server" Text="edit" OnClick="lnkEditField_Click" CommandArgument='<%# Eval("recId") %>' />
                                    <asp:LinkButton ID="lnkRemoveField" runat="server" Text="delete" OnClick="lnkRemoveField_Click" CommandArgument='<%# Eval("recId") %>' />
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </table>
            </asp:Panel>
            <asp:Panel ID="pnlSurfaceField" runat="server" Visible="false">
                <uc:surfaceField ID="surfaceField" runat="server" />
                <asp:Button ID="btnSaveSurfaceField" runat="server" CssClass="btn btn-primary" Text="Save Field" ValidationGroup="surfaceField" OnClick="btnSaveSurfaceField_Click" />
                <asp:LinkButton ID="btnCancelSurfaceField" runat="server" CssClass="btn btn-default" Text="Cancel" CausesValidation="false" OnClick="btnCancelSurfaceField_Click" />
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Panel>

<div class="modal fade" id="modLoookups" tabindex="-1" role="dialog">
    <div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
        <uc:surfaceLookups ID="surfaceLookups1" runat="server" />
    </div><div class="modal-footer">
        <asp:UpdatePanel ID="upClosePicklist" runat="server"><ContentTemplate>
            <asp:LinkButton ID="btnClosePicklist" runat="server" CssClass="btn btn-default" Text="Close" CausesValidation="false" OnClick="btnClosePicklist_Click" />
        </ContentTemplate></asp:UpdatePanel>
    </div></div></div>
</div>

<div class="modal fade" id="modLookupCategories" tabindex="-1" role="dialog">
    <div class="modal-dialog"><div class="modal-content"><div class="modal-body">
        <uc:surfaceLookupCategories ID="surfaceLookupCategories1" runat="server" />
    </div><div class="modal-footer">
        <asp:UpdatePanel ID="upCloseCategory" runat="server"><ContentTemplate>
            <asp:LinkButton ID="btnCloseCategory" runat="server" CssClass="btn btn-default" Text="Close" CausesValidation="false" OnClientClick="$('#modLookupCategories').modal('hide');" OnClick="btnCloseCategory_Click" />
        </ContentTemplate></asp:UpdatePanel>
    </div></div></div>
</div>

<div class="modal fade" id="modGridOptions" tabindex="-1" role="dialog">
    <div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
        <uc:surfaceGrids ID="surfaceGrids1" runat="server" />
    </div><div class="modal-footer">
        <asp:UpdatePanel ID="upCloseGridOptions" runat="server"><ContentTemplate>
            <asp:LinkButton ID="btnCloseGridOptions" runat="server" CssClass="btn btn-default" Text="Close" CausesValidation="false" OnClientClick="$('#modGridOptions').modal('hide');" OnClick="btnCloseGridOptions_Click" />
        </ContentTemplate></asp:UpdatePanel>
    </div></div></div>
</div>

<div class="modal fade" id="modLinkFilters" tabindex="-1" role="dialog">
    <div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
        <asp:UpdatePanel ID="upLinkFilters" runat="server"><ContentTemplate>
            <asp:GridView ID="grdLinkFilters" runat="server" AutoGenerateColumns="false" CssClass="table" OnRowDataBound="grdLinkFilters_RowDataBound">
                <Columns>
                    <asp:TemplateField HeaderText="Id"><ItemTemplate><asp:Label ID="lblId" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Linked surface"><ItemTemplate><asp:Label ID="lblLinkedSurface" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Filter field"><ItemTemplate><asp:DropDownList ID="ddlLinkedFilterField" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLinkedFilterField_SelectedIndexChanged" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Filter values"><ItemTemplate><asp:ListBox ID="lstLinkedFilterValue" runat="server" SelectionMode="Multiple" /></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
            <asp:LinkButton ID="btnSaveLinkFilters" runat="server" CssClass="btn btn-primary" Text="Save filters" OnClick="btnSaveLinkFilters_Click" />
        </ContentTemplate></asp:UpdatePanel>
    </div><div class="modal-footer">
        <button type="button" class="btn btn-default" data-dismiss="modal">Close</button>
    </div></div></div>
</div>

<div class="modal fade" id="modMapFields" tabindex="-1" role="dialog">
    <div class="modal-dialog"><div class="modal-content"><div class="modal-body">
        No map field settings.
    </div><div class="modal-footer">
        <asp:LinkButton ID="btnClose" runat="server" CssClass="btn btn-default" Text="Close" CausesValidation="false" OnClick="btnClose_Click" />
    </div></div></div>
</div>
