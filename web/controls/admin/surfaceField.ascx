<%@ Control Language="C#" AutoEventWireup="true" CodeFile="surfaceField.ascx.cs" Inherits="controls_admin_surfaceField" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
    <asp:ValidationSummary ID="ValidationSummary1" ValidationGroup="surfaceField" runat="server" />
    <asp:Panel ID="pnlResultSurfaceField" runat="server" Visible="False"><asp:Label ID="lblResultSurfaceField" CssClass="alert alert-success d-block mb-3" runat="server" /></asp:Panel>
    <div class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblDisplay" runat="server" CssClass="control-label fw-bold" Text="Name" />
            <input id="txtDisplay" runat="server" required="required" class="form-control mb-2" type="text" placeholder="Name" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" CssClass="alert alert-danger" runat="server" ControlToValidate="txtDisplay" Display="Dynamic" ErrorMessage="Please enter a name." SetFocusOnError="True" ValidationGroup="surfaceField" />
        </div>

        <div class="col-md-6 ">
            <asp:Label ID="lblType" runat="server" CssClass="control-label fw-bold" Text="Field Type " />
            <asp:DropDownList ID="ddFieldTypes" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddFieldTypes_SelectedIndexChanged" />
        </div>
    </div>


    <div class="row">
        <div id="controlsGroup" runat="server" class="col-md-6 ">
            <asp:Label ID="lblControl" runat="server" CssClass="control-label " Text="Control Type" />
            <asp:DropDownList ID="ddControls" runat="server" OnSelectedIndexChanged="ddControls_SelectedIndexChanged" AutoPostBack="True" CssClass="form-select mb-2" />
        </div>
        <div class="col-md-6 ">
            <div id="controlsImageMapGroup" runat="server">
                <asp:Label ID="lblImageMapUpload" runat="server" CssClass="control-label fw-bold" Text="Please Upload a .jpg or .png" />
                <br />
                <telerik:RadAsyncUpload runat="server" ID="radImageMapUpload" Width="20em" Localization-Select="Select Image" MaxFileInputsCount="1" MaxFileSize="1048576000" AllowedFileExtensions="jpg, png" />
                <telerik:RadProgressManager runat="server" ID="radImageMapProgress" />
                <asp:Image ID="imgImageMapPreview" runat="server" Visible="False" />
            </div>
        </div>
    </div>

    <div id="dateTypeGroup" runat="server" class="row">
        <div class="col-md-6 ">
            <asp:Label runat="server" CssClass="control-label " Text="Date Type" />
            <asp:DropDownList ID="ddSurfaceDateType" runat="server" CssClass="form-select " />
        </div>
    </div>

    <div id="mapFieldsGroup" runat="server" class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblMapFields" runat="server" CssClass="control-label fw-bold p-1" Text="Field Controls" />
            <asp:Button ID="btnMapFields" runat="server" Text="Show Map Fields" OnClick="btnMapFields_Click" CssClass="ms-2 btn btn-secondary" />
        </div>
    </div>

     <div id="actionTypeGroup" runat="server" class="row"  >
         <div class="col-md-6 ">
             <asp:Label ID="lblActionTypes" runat="server" CssClass="control-label fw-bold" Text="Calculation Type" />
             <asp:DropDownList ID="ddActionTypes" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddActionTypes_SelectedIndexChanged" />
         </div>
     </div>

     <div id="actionGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblAction" runat="server" CssClass="control-label fw-bold" Text="Calculation" />
             <asp:DropDownList ID="ddActions" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddActions_SelectedIndexChanged" />
         </div>
     </div>

      <div id="fieldAggregationGroup" runat="server" class="row" >
         <div class=" col-md-6">
             <asp:ListBox ID="lstFieldAggregation" CssClass="form-control"  SelectionMode="Multiple" Height="125px" runat="server"  />
             <br />
         </div>
     </div>

    <div id="stylingTextColourGroup" runat="server" class="row">
        <div class="col-md-2 ">
            <asp:Label runat="server" CssClass="control-label" Text="Rule" />
            <asp:DropDownList ID="ddStylingTextColourRule" runat="server" CssClass="form-select mb-2">
                <asp:ListItem Value="Less Than">Less Than</asp:ListItem>
            </asp:DropDownList>
        </div>
        <div class="col-md-2 ">
            <asp:Label runat="server" CssClass="control-label" Text="Value" />
            <asp:TextBox ID="txtStylingTextColourValue" runat="server" CssClass="form-control mb-2" />
        </div>
        <div class="col-md-2 ">
            <asp:Label runat="server" CssClass="control-label" Text="Text Colour" />
            <asp:DropDownList ID="ddStylingTextColourColour" runat="server" CssClass="form-select mb-2"  EnableViewState="False">
                <asp:ListItem Value="black">black</asp:ListItem>
                <asp:ListItem Value="blue">blue</asp:ListItem>
                <asp:ListItem Value="green">green</asp:ListItem>
                <asp:ListItem Value="grey">grey</asp:ListItem>
                <asp:ListItem Value="orange">orange</asp:ListItem>
                <asp:ListItem Value="red">red</asp:ListItem>
                <asp:ListItem Value="yellow">yellow</asp:ListItem>
            </asp:DropDownList>
        </div>
    </div>

     <div id="aggregationSurfaceGroup" runat="server" class="row"  >
         <div class="col-md-6 ">
             <asp:Label ID="lblAggregationSurface" runat="server" CssClass="control-label fw-bold" Text="Calculation Surface" />
             <asp:DropDownList ID="ddAggregationSurface" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddAggregationSurface_SelectedIndexChanged" />
         </div>
     </div>

     <div id="actionSourceGroup" runat="server" class="row" >
         <div class=" col-md-6">
             <asp:Label ID="lblActionSource" runat="server" CssClass="control-label fw-bold" Text="Calculation Source" />
             <asp:DropDownList ID="ddActionSource" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="actionSourceGroup2" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblddActionSource2" runat="server" CssClass="control-label fw-bold" Text="Divide By" />
             <asp:DropDownList ID="ddActionSource2" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="actionValueGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <span id="lblActionValue" runat="server" visible="false"
                   class="form-label">Value
                 <span style="font-size: 0.8em; font-style: italic; color: gray">use delimiter '|'</span>
             </span>

             <asp:TextBox ID="txtActionValue" runat="server" CssClass="form-control mb-2" />
         </div>
     </div>

     <div id="lookupCalcSurfaceGroup" runat="server" class="row"  >
         <div class="col-md-6 ">
             <asp:Label ID="lblLookupCalcSurface" runat="server" CssClass="control-label fw-bold" Text="Lookup Surface" />
             <asp:DropDownList ID="ddLookupCalcSurface" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddLookupCalcSurface_SelectedIndexChanged" />
         </div>
     </div>

     <div id="lookupCalcSurfaceFieldGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblLookupCalcSurfaceField" runat="server" CssClass="control-label fw-bold" Text="Field" />
             <asp:DropDownList ID="ddLookupCalcSurfaceField" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="labelSurfaceGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblLabelSurface" runat="server" CssClass="control-label fw-bold" Text="Surface App" />
             <asp:DropDownList ID="ddLabelSurface" runat="server" CssClass="form-select mb-2" AutoPostBack="True" OnSelectedIndexChanged="ddLabelSurface_SelectedIndexChanged"/>
         </div>
     </div>

     <div id="labelSourceGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblLabelSource" runat="server" CssClass="control-label fw-bold" Text="Field" />
             <asp:DropDownList ID="ddLabelSource" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

    <div id="labelStaticGroup" runat="server" class="row">
        <div class="col-md-6">
            <asp:Label runat="server" CssClass="control-label fw-bold" Text="Static Label" />
            <asp:TextBox ID="txtStaticLabel" runat="server" CssClass="form-control mb-2" />
        </div>
    </div>

    <div id="lookupGroup" runat="server" class="row" >
        <div class="col-md-6 ">
            <asp:Label ID="lblLookupCat" runat="server" CssClass="control-label fw-bold" Text="Picklist Category" />
            <asp:DropDownList ID="ddLookupCategory" runat="server" CssClass="form-select mb-2" />
        </div>
        <div class="col-md-6 ">
            <asp:Button ID="btnManagePicklists" runat="server" Text="Manage Picklists" OnClick="btnManagePicklists_Click" CssClass="mt-4 ms-2 btn  btn-secondary" />
        </div>
    </div>

     <div id="moduleLookupGroup" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblModuleLookup" AssociatedControlID="ddModuleLookup" runat="server" CssClass="control-label " Text="Module" />
                 <asp:DropDownList ID="ddModuleLookup" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddModuleLookup_SelectedIndexChanged" />
             </div>
         </div>

        <div id="moduleSurfaceGroup" runat="server" class="row">
            <div class="col-md-6 ">
                <asp:Label ID="lblModuleSurface" runat="server" CssClass="control-label" Text="Surface" />
                <asp:DropDownList ID="ddModuleSurface" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddModuleSurface_SelectedIndexChanged" />
            </div>

            <div class="col-md-6 ">
                <asp:Label ID="lblModuleSurfaceField" runat="server" CssClass="control-label" Text="Surface Field" />
                <asp:DropDownList ID="ddModuleSurfaceField" runat="server" CssClass="form-select mb-2" />
            </div>
        </div>
     </div>

    <div class="row">
         <div class="col-md-6 ">
             <asp:Label ID="lblCustomSourceOptLabel" runat="server" CssClass="control-label fw-bold" Text="Use Custom Source" />
         </div>
     </div>

     <div id="customSourceOpt" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:CheckBox ID="chkUseCustomSource" runat="server" OnCheckedChanged="chkUseCustomSource_CheckedChanged" CssClass="checkbox-inline form-check mb-2" AutoPostBack="True" />
         </div>
     </div>

     <div id="customSourceLookup" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="Label3" AssociatedControlID="ddCustomSource" runat="server" CssClass="control-label fw-bold" Text="Source" />
             <asp:DropDownList ID="ddCustomSource" runat="server" CssClass="form-select mb-2" AutoPostBack="True" OnSelectedIndexChanged="ddCustomSource_SelectedIndexChanged" />
         </div>
     </div>

     <div id="customSourceFieldDisplay" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="Label4" AssociatedControlID="lstRelationalFieldDisplay" runat="server" CssClass="control-label fw-bold" Text="Field Display" />
         </div>
         <div class="col-md-6 ">
             <asp:ListBox ID="lstRelationalFieldDisplay" SelectionMode="Multiple" Height="125" runat="server" />
         </div>
     </div>

     <div id="customSourceFieldValue" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="Label5" AssociatedControlID="ddRelationalFieldValue" runat="server" CssClass="control-label fw-bold" Text="Field Value" />
         </div>
         <div class="col-md-6 ">
             <asp:DropDownList ID="ddRelationalFieldValue" runat="server" CssClass="form-select" />
         </div>
     </div>

     <div id="customSourceWhere" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label AssociatedControlID="txtRelationalWhere" runat="server" CssClass="control-label fw-bold" Text="Where" />
         </div>
         <div class="col-md-6 ">
             <asp:TextBox ID="txtRelationalWhere" runat="server" CssClass="form-control mb-2" />
         </div>
     </div>

      <div id="customSourceOrderBy" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label AssociatedControlID="txtRelationalOrderBy" runat="server" CssClass="control-label fw-bold" Text="Order By" />
         </div>
         <div class="col-md-6 ">
             <asp:TextBox ID="txtRelationalOrderBy" runat="server" CssClass="form-control mb-2" />
         </div>
     </div>

     <div id="content" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="lblContent" runat="server" CssClass="control-label " Text="Content" />
             <asp:DropDownList ID="ddContent" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="surfaceApp" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblSurfaceApp" runat="server" CssClass="control-label " Text="Surface App" />
             <asp:DropDownList ID="ddSurfaceApps" runat="server" AutoPostBack="True" CssClass="form-select mb-2" OnSelectedIndexChanged="ddSurfaceApps_SelectedIndexChanged" />
         </div>
     </div>

     <div id="surfaceAppFields" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="lblSurfaceAppField" runat="server" CssClass="control-label " Text="Surface Field" />
             <asp:DropDownList ID="ddSurfaceAppFields" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="validationGroup" runat="server">
         <div class="row" >
             <div class="col-md-6 ">
                 <asp:Label ID="lblValidation" runat="server" AssociatedControlID="chkRequired" CssClass="control-label fw-bold" Text="Validation" />
             </div>
         </div>

         <div class="row" >
             <div class="col-md-6 ">
                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkRequired" runat="server" CssClass="" />
                     <label class="form-check-label" for="chkRequired">Required</label>
                 </div>


             </div>
         </div>
     </div>

     <div id="validationTypeGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="Label2" runat="server" CssClass="control-label fw-bold" Text="Validation Type" />
             <asp:DropDownList ID="ddlValidationType" runat="server" CssClass="form-control mb-2" />
         </div>
     </div>

     <div id="defaultDataCurrent" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblDefaultCurrent" runat="server" CssClass="control-label fw-bold" />
             </div>
         </div>

         <div class="row">
             <div class="col-md-6 ">

                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkDefaultCurrent" runat="server" ToolTip="Tick to start default date value on current date" />
                     <label class="form-check-label" for="chkDefaultCurrent">Current</label>
                 </div>
             </div>

             <div class="col-md-6 ">

                 <asp:TextBox ID="dtDefaultDate" runat="server" CssClass="form-control mb-2" MaxLength="10"
                      />
                 <asp:RegularExpressionValidator
                     ID="regDtDefaultDate"
                     runat="server"
                     ControlToValidate="dtDefaultDate"
                     ValidationExpression="^\d{4}-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])$"
                     ErrorMessage="The start date must be a valid date. Format: %Y-%m-%d"
                     />

             </div>

         </div>


     </div>

     <div id="isAutoPostback" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblIsAutoPostback" runat="server" CssClass="control-label fw-bold" Text="Auto Postback" />
             </div>
         </div>

         <div class="row">
             <div class="col-md-6 ">

                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkIsAutoPostback" runat="server" ToolTip="Tick if overflow press is to be enabled" />
                     <label class="form-check-label" for="chkIsAutoPostback">Check page for required data</label>
                 </div>
             </div>
         </div>
     </div>

     <div id="placeholderGroup" runat="server" class="row" >
         <div class="col-md-6 ">
             <asp:Label ID="lblPlaceholder" runat="server" CssClass="control-label fw-bold" Text="Placeholder" />
             <input id="txtPlaceholder" runat="server" class="form-control mb-2" type="text" />
         </div>
     </div>

    <div id="rowLimitGroup" runat="server" class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblRowLimit" runat="server" CssClass="control-label fw-bold" Text="Max Rows" />
            <input id="txtRowLimit" runat="server" class="form-control mb-2" type="text" />
        </div>
    </div>

     <div id="compositeGroup" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="lblComposite" runat="server" CssClass="control-label fw-bold" Text="Composite" />
             <asp:DropDownList ID="ddComposite" runat="server" CssClass="form-select mb-2" />
         </div>
     </div>

     <div id="isControlled" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblIsControlled" runat="server" CssClass="control-label fw-bold" Text="Security Enabled" />
             </div>
         </div>

         <div class="row">
             <div class="col-md-6 ">

                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkIsControlled" runat="server" OnCheckedChanged="chkIsControlled_CheckedChanged" AutoPostBack="True" ToolTip="Tick field to control the data with within security roles" />
                     <label class="form-check-label" for="chkIsControlled">Tick to control sensitive access</label>
                 </div>
             </div>
         </div>
     </div>

     <div id="controlledValue" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblControlledValue" runat="server" CssClass="control-label fw-bold" Text="Key" />
             </div>
         </div>

         <div class="row">
             <div class="col-md-6 ">
                 <input id="txtControlledValue" runat="server" class="control-label" readonly="readonly" />
             </div>
         </div>
     </div>

     <div id="divConfidentialNotes" runat="server" class="row">
         <div class="col-md-6 ">
             <asp:Label ID="Label1" runat="server" CssClass="control-label " ForeColor="red">
                 Please note that enabling confidential notes for comments, to store user account links is also required. You can find this in the <strong>surface properties</strong> panel.
             </asp:Label>
             <asp:CheckBox ID="chkIsConfidential" runat="server" Enabled="False" ToolTip="Tick field to store confidential data" Visible="False" />
         </div>
     </div>

     <div id="controlText" runat="server">
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="lblControlText" runat="server" CssClass="control-label fw-bold" Text="Control Text" />
             </div>
         </div>

         <div class="row">
             <div class="col-md-6">
                 <input id="txtControlText" runat="server" class="form-control mb-2" />
             </div>
         </div>
     </div>

     <div id="sigLabelText" runat="server" >
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="Label6" runat="server" CssClass="control-label fw-bold" Text="Label Text" />
                 <input id="txtSigLabelText" runat="server" class="form-control mb-2" type="text" />
             </div>
         </div>
     </div>

     <div id="sigDisclaimerText" runat="server" >
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="Label7" runat="server" CssClass="control-label fw-bold" Text="Declaration" />
                 <textarea id="txtSigDisclaimerText" rows="3" class="form-control mb-2" runat="server"></textarea>
             </div>
         </div>
     </div>

     <div id="sigAllowSignatureEdit" runat="server" >
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="Label10" runat="server" CssClass="control-label fw-bold" Text="Allow Signature Edit" Font-Bold="True" />

                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkSigAllowSignatureEdit" runat="server" />
                     <label class="form-check-label" for="chkSigAllowSignatureEdit">Allow signature edit</label>
                 </div>

             </div>
         </div>
     </div>

     <div id="signIncludePhoto" runat="server" >
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="Label8" runat="server" CssClass="control-label fw-bold" Text="Include Photo" />

                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkSigIncludePhoto" runat="server" />
                     <label class="form-check-label" for="chkSigIncludePhoto">Include photo</label>
                 </div>

             </div>
         </div>
     </div>

     <div id="sigAllowPhotoEdit" runat="server" >
         <div class="row">
             <div class="col-md-6 ">
                 <asp:Label ID="Label9" runat="server" CssClass="control-label fw-bold" Text="Allow Photo Edit" />
                 <div class="form-check  mb-2 d-flex align-items-center">
                     <asp:CheckBox ID="chkSigAllowPhotoEdit" runat="server" />
                     <label class="form-check-label" for="chkSigAllowPhotoEdit">Allow photo edit</label>
                 </div>
             </div>
         </div>
     </div>

     <asp:Panel ID="pnlSurfaceSignatureConfig" runat="server" Visible="False">
         <div class="row">
             <div class="col-md-6 ">
                 <div class="border rounded bg-light p-3">
                     <label class="control-label fw-bold mt-1">Signature Configuration</label>
                     <hr class="mt-1 mb-2"/>

                 </div>

             </div>
         </div>
     </asp:Panel>

     <asp:Panel ID="pnlDrawingConfiguration" runat="server" Visible="False">
         <div class="row">
             <div class="col-md-6 ">
                 <div  class="border rounded bg-light p-3">
                     <label class="control-label fw-bold mt-1">Drawing Configuration</label>
                     <hr class="mt-1 mb-2"/>
                     <div class="row">
                         <div class="col-md-6 ">
                             <asp:Label ID="lblDrawingPlaceholder" AssociatedControlID="fuDrawingPlaceholder" runat="server" CssClass="control-label fw-bold" Text="Drawing Placeholder" />
                             <asp:Image ID="imgDrawing" runat="server" />
                         </div>
                         <div class="col-md-6 mt-2">
                             <telerik:RadAsyncUpload runat="server" ID="fuDrawingPlaceholder" AutoAddFileInputs="False" Localization-Select="Select Image" MaxFileInputsCount="1" OnFileUploaded="fuDrawingPlaceholder_FileUploaded" />
                             <telerik:RadProgressManager runat="server" ID="RadProgressManager1" />
                         </div>
                     </div>

                     <div class="row">
                         <div class="col-md-6 bg-light">
                             <div id="divDrawingPlaceholder" runat="server" />
                         </div>
                     </div>
                 </div>
             </div>
         </div>
     </asp:Panel>

    <div id="parentGroup" runat="server" class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblParent" runat="server" CssClass="control-label fw-bold" Text="Parent" />
            <asp:DropDownList ID="ddParentFields" runat="server" CssClass="form-select mb-2" />
        </div>
    </div>

    <div class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblSequence" runat="server" CssClass="control-label fw-bold" Text="Sequence" />
            <asp:DropDownList ID="ddSequence" runat="server" CssClass="form-select mb-2" />
        </div>
    </div>

     <div class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblGridSequence" runat="server" CssClass="control-label fw-bold" Text="Grid Sequence" />
            <asp:DropDownList ID="ddGridSequence" runat="server" CssClass="form-select mb-2" />
        </div>
    </div>


    <div id="accessGroup" runat="server" class="row">
        <div class="col-md-6">
            <asp:Label ID="lblAccessLevel" runat="server" CssClass="control-label fw-bold" Text="Access Level" />
            <asp:DropDownList ID="ddAccessLevel" runat="server" CssClass="form-select mb-2" />
        </div>
    </div>

    <div id="lengthGroup" runat="server" class="row">
        <div class="col-md-6">
            <asp:Label ID="lblMaxLength" AssociatedControlID="txtLength" runat="server" CssClass="control-label fw-bold" Text="Max Length" />
            <input id="txtLength" runat="server" class="form-control mb-2" type="text" value="50" />
        </div>
    </div>

    <div class="row">
        <div id="controlSizeGroup" runat="server" class="col-md-4 col-lg-2">
            <asp:Label ID="lblControlSize" runat="server" CssClass="control-label fw-bold" Text="Control Size" />
            <asp:DropDownList ID="ddFieldSize" runat="server" CssClass="form-select mb-2">
                <asp:ListItem Value="1">1</asp:ListItem>
                <asp:ListItem Value="2">2</asp:ListItem>
                <asp:ListItem Value="3">3</asp:ListItem>
                <asp:ListItem Value="4">4</asp:ListItem>
                <asp:ListItem Value="5">5</asp:ListItem>
                <asp:ListItem Value="6">6</asp:ListItem>
                <asp:ListItem Value="7">7</asp:ListItem>
                <asp:ListItem Value="8">8</asp:ListItem>
                <asp:ListItem Value="9">9</asp:ListItem>
                <asp:ListItem Value="10">10</asp:ListItem>
                <asp:ListItem Value="11">11</asp:ListItem>
                <asp:ListItem Value="12">12</asp:ListItem>
            </asp:DropDownList>
        </div>
        <div id="labelSizeGroup" runat="server" class="col-md-4 col-lg-2">
            <asp:Label ID="lblLabelSize" runat="server" CssClass="control-label fw-bold" Text="Label Size" />
            <asp:DropDownList ID="ddLabelSize" runat="server" CssClass="form-select mb-2">
                <asp:ListItem Value="1">1</asp:ListItem>
                <asp:ListItem Value="2">2</asp:ListItem>
                <asp:ListItem Value="3">3</asp:ListItem>
                <asp:ListItem Value="4">4</asp:ListItem>
                <asp:ListItem Value="5">5</asp:ListItem>
                <asp:ListItem Value="6">6</asp:ListItem>
                <asp:ListItem Value="7">7</asp:ListItem>
                <asp:ListItem Value="8">8</asp:ListItem>
                <asp:ListItem Value="9">9</asp:ListItem>
                <asp:ListItem Value="10">10</asp:ListItem>
                <asp:ListItem Value="11">11</asp:ListItem>
                <asp:ListItem Value="12">12</asp:ListItem>
            </asp:DropDownList>
        </div>
    </div>

    <div class="row">
        <div class="col-md-6 ">
            <asp:Label ID="lblStatus" runat="server" CssClass="control-label fw-bold" Text="Visibility" />
        </div>
    </div>


     <div class="row">
         <div class="col-md-3 ">
           
             <div id="divActiveField" runat="server" class="form-check">
                 <asp:CheckBox ID="chkActiveField" runat="server" CssClass="" />
                 <label class="form-check-label">Active Field</label>
             </div>


             <div id="divHiddenField" runat="server" class="form-check">
                 <asp:CheckBox ID="chkHiddenField" runat="server" CssClass="" />
                 <label class="form-check-label" title="Hide from all areas">Hidden Field</label>
             </div>


             <div id="divGroupDefaultCollapsed" runat="server" class="form-check">
                 <asp:CheckBox ID="chkGroupDefaultCollapsed" runat="server" CssClass="" />
                 <label class="form-check-label" title="Hidden from all areas">Collapsed on Load</label>
             </div>


             <div id="divLabelHidden" runat="server" class="form-check">
                 <asp:CheckBox ID="chkLabelHidden" runat="server" CssClass="" />
                 <label class="form-check-label" title="Show Label">Show Label</label>
             </div>
         </div>


         <div class="col-md-3">

             <div id="divHiddenWizzard" runat="server" class="form-check">
                 <asp:CheckBox ID="chkHiddenWizzard" runat="server" CssClass="" />

                     <label class="form-check-label"
                            title="Tick field to hide on wizzards and surface app add new functions">
                        Hidden From Wizzard
                    </label>

             </div>

     <div id="divHiddenView" runat="server" class="form-check">
         <asp:CheckBox ID="chkHiddenView" runat="server" CssClass="" />
         <label class="form-check-label" title="Tick field to hide on surface app view new functions">Hidden From View </label>
     </div>
     <div id="divHiddenForm" runat="server" class="form-check">
     <asp:CheckBox ID="chkHiddenForm" runat="server" CssClass="" />
     <label class="form-check-label" title="Tick field to hide on surface app edit functions">Hidden From Form</label>
     </div>
     <div id="divReadOnlyField" runat="server" class="form-check">
         <asp:CheckBox ID="chkReadOnlyField" runat="server" CssClass="" />
         <label class="form-check-label" title="Tick field to hide on surface app edit functions">Read Only Field</label>
     </div>
         </div>

         <div class="col-md-3">

                                 <div id="divGridActive" runat="server" class="form-check ">
                 <asp:CheckBox ID="chkGridActive" runat="server" CssClass="" />
                 <label class="form-check-label" title="Make field availible on surface app grid">Show in Grid</label>
             </div>
                                 <div id="divFilter" runat="server" class="form-check ">
                 <asp:CheckBox ID="chkFilter" runat="server" CssClass="" />
                 <label class="form-check-label" title="Make field availible for filtering on the surface app grid">Filterable</label>
             </div>

                                 <div id="divComparable" runat="server" class="form-check ">
                 <asp:CheckBox ID="chkComparable" runat="server" CssClass="" />
                 <label class="form-check-label" title="Make it possible to do text comparison in the link filter section on the surface app grid">Comparable</label>
             </div>

                                 <div id="divUnique" runat="server" class="form-check ">
                 <asp:CheckBox ID="chkUnique" runat="server" CssClass="" />
                 <label class="form-check-label" title="Make unbale to group">
                     Unique
                 </label>
             </div>
         </div>

         <div class="col-md-3 ">
             <div id="divAlternateView" runat="server" class="form-check ">
                 <asp:CheckBox ID="chkAlternateView" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to get better control over radio and checkbox elements">Alternate View</label>
             </div>
             <div id="divNewLine" runat="server" class="form-check">
                 <asp:CheckBox ID="chkNewLine" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to format checkbox list controls">On New Line</label>
             </div>
             <div id="divBottomBorder" runat="server" class="form-check">
                 <asp:CheckBox ID="chkBottomBorder" runat="server" CssClass="" />
                 <label class="form-check-label" title="Adds a bottom border when using semantic tags">Hr Clear After</label>
             </div>
             <div id="divFullBorder" runat="server" class="form-check">
                 <asp:CheckBox ID="chkFullBorder" runat="server" CssClass="" />
                 <label class="form-check-label" title="Adds a border box when using semantic tags">Hr Clear Box</label>
             </div>
             <div id="divBulkUpdate" runat="server" class="form-check">
                 <asp:CheckBox ID="chkBulkUpdate" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to enable bulk update of field values from grid">Bulk Update</label>
             </div>
             <div id="divCurrency" runat="server" class="form-check">
                 <asp:CheckBox ID="chkCurrency" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to format data on grid with currency values.">Currency</label>
             </div>
             <div id="divSummaryGrid" runat="server" class="form-check">
                 <asp:CheckBox ID="chkSummaryGrid" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to format data on grid with columns for week days instead of data.">Summary Grid</label>
             </div>
             <div id="divVerticalHeader" runat="server" class="form-check">
                 <asp:CheckBox ID="chkVerticalHeader" runat="server" CssClass="" />
                 <label class="form-check-label" title="Tick to flip grid headers so that they're rendered vertically.">Vertical Header</label>
             </div>
             <div id="divIsGrouped" runat="server" class="form-check">
                 <asp:CheckBox ID="chkIsGrouped" runat="server" CssClass="" />
                 <label class="form-check-label" title="Indicate that the field is to be included in the Group By" >Group By</label>
             </div>
             <div id="divIsCloneable" runat="server" class="form-check">
                 <asp:CheckBox ID="chkIsCloneable" runat="server" CssClass="" />
                 <label class="form-check-label" title="Indicate that the field is to be cloneable">Cloneable</label>
             </div>
         </div>
     </div>
