/*
 * Lists, uploads, previews and deletes attachment records for the entity named by the session's
 * moduleId and entityId keys. Each record is rendered in a repeater as a file-type icon link or an
 * image thumbnail. Two upload events write the file under ~/upload/<folder>/ and then insert or
 * update an oAttachment row; in history mode, set through HistorySurfaceItemId, they first create
 * one oNote per batch of uploads and attach the files to it. The edit link loads a record into
 * Session["Attachment"], so the next upload updates that record instead of inserting a new one,
 * and Save or Cancel clear that key and rebind the list. The session objects surface, surfaceItem,
 * note, task and product are both read and filled here. Button and link visibility is trimmed by
 * subject resource role and by user type.
 */
using System;
using System.Configuration;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
//----------------
// PALS Namespaces
//----------------
using framework_business;
using framework_library;


public partial class controls_admin_attachments : System.Web.UI.UserControl, IControlBase
{
    #region "Properties"

    /// <summary>
    /// Surface item whose change history this control shows; zero means normal mode. It is kept in
    /// ViewState so it survives postbacks after ReloadControl takes it from the session. It
    /// switches both binding and uploading onto the note-based history path.
    /// </summary>
    public int HistorySurfaceItemId
    {
        get
        {
            if (ViewState["HistorySurfaceItemId"] == null)
            {
                return 0;
            }
            else
            {
                // The value is stored as an int, so the ToString and Parse round trip gives back
                // the same number.
                return int.Parse(ViewState["HistorySurfaceItemId"].ToString());
            }
        }
        set
        {
            ViewState["HistorySurfaceItemId"] = value;
        }
    }    //end member property

    #endregion
    #region "user methods"
    /// <summary>
    /// Fills rptAttachments for the current session entity, and binds nothing unless both entityId
    /// and moduleId pass utils.verifySession. In history mode it gathers the attachments of the
    /// notes on the surface item. Otherwise it sets the header label for the module and queries
    /// attachments directly, and Tasks go through a stored procedure. Any exception is logged and
    /// the user is sent to /error.
    /// </summary>
    private void BindAttachmentData()
    {
        try
        {
            if (utils.verifySession("entityId") && utils.verifySession("moduleId"))
            {
                int moduleId = int.Parse(Session["moduleId"].ToString());
                int entityId = int.Parse(Session["entityId"].ToString());
                int typeId = 0;
                string sFilesFieldName = string.Empty;

                // Optional field name. When set, it narrows both the history note query and the
                // direct attachment query to that field.
                if (utils.verifySession("fieldNameFile")) { sFilesFieldName = Session["fieldNameFile"].ToString(); };

                ArrayList arlielements = new ArrayList();
                // History mode: the attachments hang off notes recorded on the surface item, not
                // off the item itself, which is how both upload handlers store them.
                if (HistorySurfaceItemId != 0)
                {
                    // get all notes for this item
                    ArrayList arlNotes = new ArrayList();

                    // get the files feild
                    if (sFilesFieldName != string.Empty)
                    {
                        // Criteria are a comma-separated field list matched position by position
                        // against a comma-joined value list, here e.g. "Files,1" for name and
                        // active flag. If several fields match, each pass replaces arlNotes, so
                        // only the notes of the last match remain.
                        foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName,isActive", sFilesFieldName + ",1", "", "pal_", false))
                        {
                            // Notes on this surface item for that field's recId, newest first. The
                            // module value is the SurfaceItems member's integer, the same value
                            // the upload handlers save on the note.
                            arlNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId,fieldName", pNums.Module.SurfaceItems.GetHashCode() + "," + HistorySurfaceItemId.ToString() + "," + surfaceField.recId, "recId DESC", "pal_", false);
                        }
                    }
                    else
                    {
                        // Without a field name, every note on the surface item is taken.
                        arlNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId", pNums.Module.SurfaceItems.GetHashCode() + "," + HistorySurfaceItemId.ToString(), "recId DESC", "pal_", false);
                    }
                    foreach (oNote _Note in arlNotes)
                    {
                        // Attachments are looked up with the session moduleId and each note's
                        // recId, newest saved first, and appended in note order. The list is
                        // therefore grouped by note and then by date.
                        foreach (oAttachment _attachment in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", moduleId + "," + _Note.recId, "dateSaved DESC", "pal_", false))
                        {
                            arlielements.Add(_attachment);
                        }
                    }//end forachc
                } //end if no is > 0
                else
                {
                    // Normal mode: the module decides which label text and which session objects
                    // are prepared before the attachment query runs.
                    pNums.Module eModule = (pNums.Module)System.Enum.ToObject(typeof(pNums.Module), moduleId);
                    switch (eModule)
                    {
                        case pNums.Module.Product:
                            if (utils.verifySession("product"))
                            {
                                oProduct _Product = (oProduct)Session["product"];
                                // The product is only read for its display text; nothing is
                                // fetched when it is not cached.
                                lblEntityName.Text = _Product.display;
                            }
                            break;
                        case pNums.Module.SurfaceItems:
                            // The cached surfaceItem and its surface are refreshed on every bind.
                            // Indexing [0] means a missing record throws and ends in the catch
                            // block. The upload handlers reuse these session objects to build the
                            // folder path.
                            Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", entityId.ToString(), "", "pal_", false)[0];
                            Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];

                            // docName is a one-shot override: it shows the disclaimer and is then
                            // removed, so the next bind falls back to the surface name.
                            if (Session["docName"] != null)
                            {
                                lblEntityName.Text = Session["docName"].ToString();
                                this.disclaimer.Visible = true;
                                utils.disposeSession("docName");
                            }
                            else
                            {
                                oSurface _Surface = (oSurface)Session["surface"];
                                lblEntityName.Text = _Surface.surface;
                                // Surface-specific upload rights compare the numeric user type. On
                                // NonofficialLanguagePapers the new button is hidden below author
                                // and also for students; on HelpGuides it is hidden below alpha.
                                // rptAttachments_ItemCreated applies the same thresholds to the
                                // edit and remove links.
                                if (_Surface.name == "NonofficialLanguagePapers")
                                {
                                    if (handler.ReturnUser().userType < pNums.UserType.author.GetHashCode())
                                    {
                                        btnNewAttachment.Visible = false;
                                    }
                                    if (handler.ReturnUser().userType == pNums.UserType.student.GetHashCode())
                                    {
                                        btnNewAttachment.Visible = false;
                                    }
                                }
                                else if (_Surface.name == "HelpGuides")
                                {
                                    if (handler.ReturnUser().userType < pNums.UserType.alpha.GetHashCode())
                                    {
                                        btnNewAttachment.Visible = false;
                                    }
                                }

                            }
                            break;
                        case pNums.Module.Notes:
                            // The note is loaded only when it is not cached yet. An empty result
                            // leaves both the session and the label unchanged.
                            if (!utils.verifySession("note"))
                            {
                                ArrayList arlNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", entityId.ToString(), "", "pal_", false);
                                if (arlNotes != null && arlNotes.Count > 0) Session["note"] = (oNote)arlNotes[0];
                            }

                            if (utils.verifySession("note"))
                            {
                                lblEntityName.Text = ((oNote)Session["note"]).title;
                            }

                            break;
                        case pNums.Module.Tasks:
                            // For Tasks the session entityId is a task history record. The task is
                            // reached through its taskId and cached in Session["task"], which the
                            // procedure call below and both upload handlers read. Task lookups
                            // pass true as the last data-access argument, as every task query in
                            // this class does.
                            oTaskHistory _taskHistory = (oTaskHistory)xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "recId", entityId.ToString(), "", "pal_", true)[0];
                            oTask _task = (oTask)xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", _taskHistory.taskId.ToString(), "", "pal_", true)[0];
                            Session["task"] = _task;
                            lblEntityName.Text = "Task: " + _task.name;
                            break;
                    } //end eModule

                    // Tasks list their attachments through sp_TaskAttachments, passing the module
                    // id and the task's recId as named parameters.
                    if (eModule == pNums.Module.Tasks)
                    {
                        List<oDynamicParam> lstParams = new List<framework_library.oDynamicParam>();

                        oDynamicParam paramModuleId = new oDynamicParam();
                        paramModuleId.paramDisplayName = "moduleId";
                        paramModuleId.paramObject = moduleId;
                        lstParams.Add(paramModuleId);

                        oDynamicParam paramtaskId = new oDynamicParam();
                        paramtaskId.paramDisplayName = "taskId";
                        paramtaskId.paramObject = (Session["task"] as oTask).recId;
                        lstParams.Add(paramtaskId);

                        arlielements = xData.GetTypedCollectionByProc("recId", typeof(oAttachment), "sp_TaskAttachments", lstParams, "pal_", true);
                    }
                    else
                    {
                        // Other modules query by module and entity ids, ordered by the sequence
                        // column. The fieldName filter is added when a field name is set, and the
                        // typeId filter only when typeId is positive.
                        if (sFilesFieldName != string.Empty)
                        {
                            if (typeId > 0)
                            {
                                arlielements = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,typeId,fieldName", moduleId + "," + entityId + "," + typeId + "," + sFilesFieldName, "sequence", "pal_", false);
                            }
                            else
                            {
                                arlielements = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,fieldName", moduleId + "," + entityId + "," + sFilesFieldName, "sequence", "pal_", false);
                            }
                        }
                        else
                        {
                            if (typeId > 0)
                            {
                                arlielements = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,typeId", moduleId + "," + entityId + "," + typeId, "sequence", "pal_", false);
                            }
                            else
                            {
                                // Example: moduleId 3 and entityId 42 give the criteria value
                                // "3,42" for the fields "moduleId,entityId".
                                arlielements = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", moduleId + "," + entityId, "sequence", "pal_", false);

                            }
                        }
                    }
                }

                // A null result leaves the repeater's previous binding in place rather than
                // clearing it.
                if (arlielements != null)
                {
                    rptAttachments.DataSource = arlielements;
                    rptAttachments.DataBind();
                }
            }
        }
        catch (Exception ex)
        {
            // Redirecting with false does not end the request at once, so the rest of the page
            // lifecycle still runs after the error is logged.
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }
    private void BindAttachmnentTypes()
    {
        try
        {


        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    private void BindSequence()
    {
        try
        {


        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Prepares the edit panel for one attachment. The current-file panel and the download link
    /// appear only when the file name is neither empty nor the literal "none"; otherwise the label
    /// reads "none". The image preview is hidden in both cases.
    /// </summary>
    private void PopulatePageFormValues(ref oAttachment _Attachment)
    {
        try
        {
            if (_Attachment.fileName != string.Empty && _Attachment.fileName != "none")
            {
                pnlCurrent.Visible = true;
                lblCurrentFile.Text = _Attachment.fileName;
                imgAttachmentPreview.Visible = false;
                lnkPrviewDocument.Visible = true;

            }
            else
            {
                pnlCurrent.Visible = false;
                imgAttachmentPreview.Visible = false;
                lblCurrentFile.Text = "none";
                lnkPrviewDocument.Visible = false;
            }
            pNums.Module eModule = (pNums.Module)System.Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId);
            switch (eModule)
            {
                case pNums.Module.Product:
                    if (utils.verifySession("product"))
                    {
                        oProduct _Product = (oProduct)Session["product"];
                    }
                    break;
                case pNums.Module.SurfaceItems:
                    break;
                case pNums.Module.Notes:
                    break;

            }


        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Marks the attachment active. For an image attached to the product held in
    /// Session["product"], it also copies the file name onto that product and updates the product
    /// row. The attachment row itself is written by the caller, since the upload handlers update or
    /// insert it right after this call.
    /// </summary>
    private void SavePageFormValues(ref oAttachment _Attachment)
    {
        try
        {
            _Attachment.isActive = true;
            if (_Attachment.typeId == pNums.AttachmentType.Image.GetHashCode())
            {
                switch ((pNums.Module)System.Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId))
                {
                    case pNums.Module.Product:
                        if (utils.verifySession("product"))
                        {
                            oProduct _Product = (oProduct)Session["product"];
                            // The entity check stops an image uploaded for a different product
                            // from overwriting the cached product's file name.
                            if (_Product.recId == _Attachment.entityId)
                            {
                                _Product.fileName = _Attachment.fileName;
                                xData.UpdateTyped("recId", _Product.recId.ToString(), typeof(oProduct), _Product, "pal_", false);
                            }
                        }
                        break;
                    case pNums.Module.SurfaceItems:
                        break;
                    case pNums.Module.Notes:
                        break;
                }


            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows either the form panel or the list panel, never both; an unknown name leaves both as
    /// they are. The result message is hidden in every case, so a caller that wants it shown must
    /// set it after toggling.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlAttachmentPage":
                pnlAttachmentPage.Visible = true;
                pnlAttachmentList.Visible = false;
                break;
            case "pnlAttachmentList":
                pnlAttachmentPage.Visible = false;
                pnlAttachmentList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Returns to the list view and hides the new-attachment button for the Grader, Initiator and
    /// ReviewerBEnglish subject roles. A role of 0, meaning no subject in session or a failed
    /// lookup, leaves the button alone. BindAttachmentData may still hide it for restricted
    /// surfaces.
    /// </summary>
    private void SetupAttachmentScreen()
    {
        try
        {
            TogglePanels("pnlAttachmentList");
            int eRole = GetSubjectResourceRole();
            if (eRole > 0)
            {
                switch ((examNums.SubjectResourceRole)System.Enum.ToObject(typeof(examNums.SubjectResourceRole), eRole))
                {
                    case examNums.SubjectResourceRole.Grader:
                    case examNums.SubjectResourceRole.Initiator:
                        btnNewAttachment.Visible = false;
                        break;
                    case examNums.SubjectResourceRole.ReviewerBEnglish:
                        btnNewAttachment.Visible = false;
                        break;
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Find the attachment type and return appropriate path.
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="folderName"></param>
    /// <param name="fileName"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public string GetImage(object sourcePath, object folderName, object fileName, object type)
    {
        // File attachments and a null type both get the generic document icon. Other types point
        // at the thumbnail that radImageUpload_FileUploaded writes. With an empty source path,
        // folder "note/12" and file "12_abc.jpg", the result is
        // "/upload/note/12/thumb/12_abc.jpg". A task attachment instead starts with the WebAddy
        // setting stored in sourcePath.
        string sOut = string.Empty;
        string sSourcePath = string.Empty;

        if (type != null)
        {
            // The type arrives as an object from the repeater, so it is compared through its
            // string form.
            if (int.Parse(type.ToString()) == pNums.AttachmentType.File.GetHashCode())
            {
                sOut = "/images/doc.png";
            }
            else
            {
                if (sourcePath != null && sourcePath.ToString() != string.Empty) { sSourcePath = sourcePath.ToString(); }
                sOut = sSourcePath + "/upload/" + folderName.ToString() + "/thumb/" + fileName.ToString();
            }
        }
        else
        {
            sOut = "/images/doc.png";
        }

        return sOut;
    }

    /// <summary>
    /// Maps the text after the last dot, lower-cased, to Font Awesome icon and palette classes. For
    /// "/upload/task/3/12_ab.PDF" the extension is ".pdf", which gives the pdf icon with
    /// palette-remove. Extensions not listed, such as ".pptx", get the plain text icon with
    /// palette-add.
    /// </summary>
    private string GetFileIconClass(string _file)
    {
        //https://fortawesome.github.io/Font-Awesome/icons/
        string sOut = "";
        int index = _file.LastIndexOf(".");
        string sExtention = _file.Substring(_file.LastIndexOf(".")).ToLower();

        switch (sExtention)
        {
            case ".jpg":
                sOut = "fa fa-file-picture-o palette-back";
                break;
            case ".doc":
                sOut = "fa fa-file-word-o palette-add";
                break;
            case ".gif":
                sOut = "fa fa-file-picture-o palette-back";
                break;
            case ".html":
                sOut = "fa fa-html5 palette-default";
                break;
            case ".htm":
                sOut = "fa fa-html5 palette-default";
                break;
            case ".xls":
                sOut = "fa fa-file-excel-o palette-edit";
                break;
            case ".jpeg":
                sOut = "fa fa-file-picture-o palette-back";
                break;
            case ".txt":
                sOut = "fa fa-file-text-o palette-default";
                break;
            case ".png":
                sOut = "fa fa-file-picture-o palette-back";
                break;
            case ".xlsx":
                sOut = "fa fa-file-excel-o palette-edit";
                break;
            case ".pdf":
                sOut = "fa fa-file-pdf-o palette-remove";
                break;
            case ".docx":
                sOut = "fa fa-file-word-o palette-add";
                break;
            default:
                sOut = "fa fa-file-text-o palette-add";
                break;
        }



        return sOut;

    }

    /// <summary>
    /// Returns the current user's role for the subject in Session["authsubjectId"] as an int, or 0
    /// when that key is missing. Exceptions are logged without a redirect and still return 0, so
    /// callers treat a failed lookup like having no role. rptAttachments_ItemCreated and
    /// ItemDataBound each call it once per repeater row.
    /// </summary>
    public int GetSubjectResourceRole()
    {
        int iOut = 0;
        try
        {
            oUser _User = handler.ReturnUser();
            if (utils.verifySession("authsubjectId"))
            {
                iOut = examHandler.GetSubjectResourceRole(int.Parse(Session["authsubjectId"].ToString()), _User);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
        }
        return iOut;
    }

    #endregion
    #region "user events"
    /// <summary>
    /// Public refresh. A HistorySurfaceItemId in the session is moved into ViewState and removed
    /// from the session, so it is consumed by one load, and the panel header is hidden for the
    /// embedded history view. After that the screen is reset and the list is bound.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            if (utils.verifySession("HistorySurfaceItemId"))
            {
                HistorySurfaceItemId = int.Parse(Session["HistorySurfaceItemId"].ToString());
                utils.disposeSession("HistorySurfaceItemId");
                this.lblAttachmentsFor.Text = "";
                this.lblEntityName.Text = "";
                // Page_Load repeats these header changes on every later request while
                // HistorySurfaceItemId stays set in ViewState.
                divPanelBody.Attributes.CssStyle.Add("padding-top", "0px");
                divPanelHeading.Visible = false;
                divPanelPrimary.Attributes.Remove("class");
            }
            SetupAttachmentScreen();
            BindAttachmentData();
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData()
    {

    }
    #endregion
    /// <summary>
    /// On the first load it sets up the list screen; the list itself is bound by ReloadControl and
    /// the event handlers, not here. On every request in history mode the header is hidden again.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!this.Page.IsPostBack)
            {
                BindSequence();
                BindAttachmnentTypes();
                SetupAttachmentScreen();
            }
            if (HistorySurfaceItemId != 0)
            {
                this.lblAttachmentsFor.Text = "";
                this.lblEntityName.Text = "";
                divPanelBody.Attributes.CssStyle.Add("padding-top", "0px");
                divPanelHeading.Visible = false;
                divPanelPrimary.Attributes.Remove("class");
            }

            // Registering the download link as a full postback control lets its click stream a
            // file, which an asynchronous partial postback cannot carry.
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(this.lnkPrviewDocument);
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Downloads the attachment held in Session["Attachment"], which lnkEdit_Click sets. The
    /// content type is chosen by substring of the lower-cased name. Longer extensions are tested
    /// first because ".xls", ".doc" and ".ppt" also match ".xlsx", ".docx" and ".pptx". Any other
    /// extension keeps the response's existing content type.
    /// </summary>
    protected void lnkPrviewDocument_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("Attachment"))
            {
                oAttachment _Attachment = (oAttachment)Session["Attachment"];
                Response.Clear();

                if (_Attachment.fileName.ToLower().Contains(".xlsx"))
                {
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                }
                else if (_Attachment.fileName.ToLower().Contains(".xls"))
                {
                    Response.ContentType = "Application/vnd.ms-excel";
                }
                else if (_Attachment.fileName.ToLower().Contains(".docx"))
                {
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                }
                else if (_Attachment.fileName.ToLower().Contains(".doc"))
                {
                    Response.ContentType = "Application/vnd.ms-word";
                }
                else if (_Attachment.fileName.ToLower().Contains(".pptx"))
                {
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.presentationml.presentation";
                }
                else if (_Attachment.fileName.ToLower().Contains(".ppt"))
                {
                    Response.ContentType = "Application/vnd.ms-powerpoint";
                }
                else if (_Attachment.fileName.ToLower().Contains(".pdf"))
                {
                    Response.ContentType = "Application/pdf";
                }
                else if (_Attachment.fileName.ToLower().Contains(".zip"))
                {
                    Response.ContentType = "Application/x-compressed";
                }

                // The attachment disposition makes the browser save the stored name, such as
                // "42_ab12cd34e.pdf", not the name originally uploaded.
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + _Attachment.fileName);
                string filePath = string.Empty;

                // The file subfolder is tried first, then the folder root, where
                // radDocUpload_FileUploaded saves documents. If neither file exists, only the
                // headers are sent.
                filePath = Server.MapPath("~/upload/" + _Attachment.folderName + "/file/" + _Attachment.fileName);
                if (File.Exists(filePath))
                {
                    Response.TransmitFile(filePath);
                }
                else
                {
                    filePath = Server.MapPath("~/upload/" + _Attachment.folderName + "/" + _Attachment.fileName);
                    if (File.Exists(filePath))
                    {
                        Response.TransmitFile(filePath);
                    }

                }
                // Flush sends what has been written. SuppressContent and CompleteRequest keep the
                // page's own markup from being appended to the file and skip the rest of the
                // pipeline.
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();


            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Opens an empty form for a new attachment. Resetting AttachmentId to 0 and dropping
    /// Session["Attachment"] makes the next upload insert a new row instead of updating a record
    /// edited earlier.
    /// </summary>
    protected void btnNewAttachment_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlAttachmentPage");
            Session["AttachmentId"] = 0;
            utils.disposeSession("Attachment");
            oAttachment _Attachment = new oAttachment();
            PopulatePageFormValues(ref _Attachment);
            if (utils.verifySession("moduleId"))
            {
                int moduleId = int.Parse(Session["moduleId"].ToString());
                switch ((pNums.Module)System.Enum.ToObject(typeof(pNums.Module), moduleId))
                {
                    case pNums.Module.Product:
                        if (utils.verifySession("product"))
                        {
                            oProduct _Product = (oProduct)Session["product"];
                        }
                        break;
                    case pNums.Module.SurfaceItems:
                        if (utils.verifySession("surface"))
                        {
                            oSurface _Surface = (oSurface)Session["surface"];
                        }
                        break;
                    case pNums.Module.Notes:
                        if (utils.verifySession("note"))
                        {
                            oNote _Note = (oNote)Session["note"];
                        }
                        break;
                    case pNums.Module.Tasks:
                        if (utils.verifySession("task"))
                        {
                            oTask _Task = (oTask)Session["task"];
                        }
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Opens the form for the attachment whose recId is the clicked link's CommandArgument. Only
    /// the first match is used, and it is stored in Session["Attachment"], so a following upload
    /// updates that row and the download link serves it. Senders that are not a LinkButton, and ids
    /// of 0 or less, do nothing.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oAttachment _Attachment = new oAttachment();
        ArrayList arlAttachments = new ArrayList();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                if (recId > 0)
                {
                    Session["AttachmentId"] = recId;
                    int moduleId = 0;
                    if (utils.verifySession("moduleId"))
                    {
                        moduleId = int.Parse(Session["moduleId"].ToString());
                    }

                    // Task attachments are read with the true flag, matching how the upload
                    // handlers save them.
                    if (moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        arlAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", true);
                    }
                    else
                    {
                        arlAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", false);
                    }

                    foreach (object _object in arlAttachments)
                    {
                        _Attachment = (oAttachment)_object;
                        PopulatePageFormValues(ref _Attachment);
                        Session["Attachment"] = _Attachment;
                        break;
                    }

                    TogglePanels("pnlAttachmentPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the attachment row named by the link's CommandArgument, then its files on disk. Only
    /// the first matching row is handled, and files are removed only when the row delete reports
    /// success.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                ArrayList arlAttachments = new ArrayList();
                int moduleId = 0;
                if (utils.verifySession("moduleId"))
                {
                    moduleId = int.Parse(Session["moduleId"].ToString());
                }

                if (moduleId == pNums.Module.Tasks.GetHashCode())
                {
                    arlAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", true);
                }
                else
                {
                    arlAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", false);
                }

                foreach (oAttachment _attachment in arlAttachments)
                {
                    bool bDelete = false;
                    if (moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        bDelete = xData.DeleteTyped("recId", _attachment.recId.ToString(), typeof(oAttachment), "pal_", true);
                    }
                    else
                    {
                        bDelete = xData.DeleteTyped("recId", _attachment.recId.ToString(), typeof(oAttachment), "pal_", false);
                    }

                    if (bDelete)
                    {
                        // Documents live at the folder root, where radDocUpload_FileUploaded saves
                        // them. Images have an image copy and a thumbnail, and each is deleted
                        // when present.
                        if (_attachment.typeId == pNums.AttachmentType.File.GetHashCode())
                        {
                            string filePath = string.Empty;
                            filePath = Server.MapPath("~/upload/" + _attachment.folderName + "/" + _attachment.fileName);
                            if (File.Exists(filePath))
                            { File.Delete(filePath); }

                        }
                        else if (_attachment.typeId == pNums.AttachmentType.Image.GetHashCode())
                        {
                            string filePath = string.Empty;
                            filePath = Server.MapPath("~/upload/" + _attachment.folderName + "/thumb/" + _attachment.fileName);
                            string sImagePath = string.Empty;
                            sImagePath = Server.MapPath("~/upload/" + _attachment.folderName + "/image/" + _attachment.fileName);
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                            if (File.Exists(sImagePath))
                            {
                                File.Delete(sImagePath);
                            }
                        }
                        // The list is rebound before the confirmation is shown. A failed delete
                        // shows no message and leaves the list as it was.
                        BindAttachmentData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected Attachment was deleted successfully.";
                    }
                    break;
                } //end forech
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Abandons editing. It clears the edit state kept in AttachmentId and Session["Attachment"],
    /// so later uploads insert new rows, then rebinds and returns to the list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["AttachmentId"] = 0;

            utils.disposeSession("Attachment");

            BindAttachmentData();
            TogglePanels("pnlAttachmentList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Ends an upload batch. A session attachment with a positive recId, already written by an
    /// upload handler, is passed through SavePageFormValues and then dropped from the session; one
    /// without a recId stays. The list is then rebound and the list screen restored.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oAttachment _Attachment = new oAttachment();
        try
        {
            // Clearing this makes the next history-mode upload create a fresh note instead of
            // adding its files to the previous batch's note.
            ViewState["newNote"] = null;
            if (utils.verifySession("entityId") && utils.verifySession("moduleId"))
            {
                if (utils.verifySession("Attachment"))
                {
                    _Attachment = (oAttachment)Session["Attachment"];
                    SavePageFormValues(ref _Attachment);
                    if (_Attachment.recId > 0) { utils.disposeSession("Attachment"); }
                }
                BindAttachmentData();
                SetupAttachmentScreen();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void ddAttachmentType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Stores one uploaded image and its attachment row. Without a user in session it redirects
    /// home, and without entityId and moduleId it does nothing. The owner is either the session
    /// module and entity or, in history mode, a note on the surface item. The image is saved to
    /// temp, resized into image and cropped into thumb, and the row is then updated or inserted.
    /// </summary>
    protected void radImageUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment _Attachment = new oAttachment();

        try
        {
            if (!utils.verifySession("user"))
            {


                Response.Redirect("/home", false);
                // Redirecting with false keeps the method running, so the return is what stops the
                // upload from being processed.
                return;
            }

            oUser _User = (oUser)Session["user"];

            if (utils.verifySession("entityId") && utils.verifySession("moduleId"))
            {
                // An attachment loaded by lnkEdit_Click is reused, so its recId and other fields
                // carry over and this upload replaces it.
                if (utils.verifySession("Attachment")) { _Attachment = (oAttachment)Session["Attachment"]; }
                int iEntityId = 0;
                int iModuleId = 0;
                string sFilesFieldName = string.Empty;

                if (utils.verifySession("fieldNameFile")) { sFilesFieldName = Session["fieldNameFile"].ToString(); };
                if (HistorySurfaceItemId == 0)
                {
                    iModuleId = int.Parse(Session["moduleId"].ToString());
                    iEntityId = int.Parse(Session["entityId"].ToString());
                }
                else
                {
                    oNote _note = new oNote();
                    // One note per batch: the first upload after btnSave_Click creates the note
                    // and caches it in ViewState, and later files in the batch reuse it. Its
                    // fieldName holds the recId of the last active surface field matching
                    // sFilesFieldName, or "0" when none matched. BindAttachmentData filters
                    // history notes by that same value.
                    if (ViewState["newNote"] == null)
                    {
                        int sFieldRecId = 0;
                        foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName,isActive", sFilesFieldName + ",1", "", "pal_", false))
                        {
                            sFieldRecId = surfaceField.recId;
                        }

                        _note.caption = "New file(s) were added.";
                        _note.dateSaved = System.DateTime.Now;
                        _note.entityId = HistorySurfaceItemId;
                        _note.fieldName = sFieldRecId.ToString();
                        _note.isActive = true;
                        _note.moduleId = pNums.Module.SurfaceItems.GetHashCode();
                        _note.title = "File(s) added";
                        _note.typeId = 1;
                        _note.userIdSaved = _User.recId;
                        if (iModuleId == pNums.Module.Tasks.GetHashCode())
                        {
                            _note.recId = xData.SaveTyped("recId", typeof(oNote), _note, "pal_", true);
                        }
                        else
                        {
                            _note.recId = xData.SaveTyped("recId", typeof(oNote), _note, "pal_", false);
                        }

                        ViewState["newNote"] = _note;
                    }
                    else
                    {
                        _note = (oNote)ViewState["newNote"];
                    }

                    // Pointing the attachment at the Notes module and the note's recId makes the
                    // Notes case below build the folder from Session["note"]; note 57 gives
                    // "note/57".
                    Session["note"] = _note;
                    iModuleId = (int)pNums.Module.Notes;
                    iEntityId = _note.recId;
                }

                _Attachment.entityId = iEntityId;
                _Attachment.moduleId = iModuleId;
                _Attachment.fieldName = sFilesFieldName;
                // The type decides later display and deletion: image rows get a thumbnail preview,
                // and both image copies are removed on delete.
                _Attachment.typeId = pNums.AttachmentType.Image.GetHashCode();

                int userId = _User.recId;
                // Existing rows get update stamps and new rows get save stamps. The original saver
                // is kept, and ItemDataBound shows that saver's name.
                if (_Attachment.recId > 0)
                {
                    _Attachment.userIdUpdated = userId;
                    _Attachment.dateUpdated = DateTime.Now;
                }
                else
                {

                    _Attachment.userIdSaved = userId;
                    _Attachment.dateSaved = DateTime.Now;
                }



                // Folder under ~/upload: surface 7 with item 15 gives "surface/7/15", and task 9
                // gives "task/9" plus the WebAddy setting as source path. If the note or task is
                // not in the session, folderName keeps whatever value the object already had.
                // Unlisted modules use "attachments".
                switch ((pNums.Module)System.Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId))
                {
                    case pNums.Module.Product:
                        _Attachment.folderName = "products";
                        break;
                    case pNums.Module.SurfaceItems:
                        // Missing surface objects are loaded so the path can be built. Indexing
                        // [0] throws into the catch block when the record does not exist.
                        if (!utils.verifySession("surfaceItem"))
                        {
                            Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", iEntityId.ToString(), "", "pal_", false)[0];
                        }
                        if (!utils.verifySession("surface"))
                        {
                            Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];
                        }
                        string path = "surface/";
                        path += ((oSurface)Session["surface"]).recId.ToString();
                        path += "/";
                        path += ((oSurfaceItem)Session["surfaceItem"]).recId.ToString();
                        _Attachment.folderName = path;
                        break;
                    case pNums.Module.Notes:
                        if (utils.verifySession("note"))
                        {
                            path = "note/";
                            path += ((oNote)Session["note"]).recId.ToString();
                            _Attachment.folderName = path;
                        }
                        break;
                    case pNums.Module.Tasks:
                        if (utils.verifySession("task"))
                        {
                            path = "task/";
                            path += ((oTask)Session["task"]).recId.ToString();
                            _Attachment.folderName = path;
                            _Attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                        }
                        break;
                    default:
                        _Attachment.folderName = "attachments";
                        break;
                }

                // The display name drops the last extension, so "Site plan.v2.jpg" becomes "Site
                // plan.v2". The stored name is the entity id, an underscore, utils.RandomString(9,
                // true) and the original extension, e.g. "42_ab12cd34e.jpg", so two uploads of one
                // file get different names.
                _Attachment.display = e.File.FileName.Remove(e.File.FileName.LastIndexOf("."));
                _Attachment.fileName = _Attachment.entityId + "_" + utils.RandomString(9, true) + e.File.FileName.Substring(e.File.FileName.LastIndexOf("."));

                string filePathMain = Server.MapPath("~/upload/" + _Attachment.folderName + "/image/");
                string filePathThumbnail = Server.MapPath("~/upload/" + _Attachment.folderName + "/thumb/");
                string filePathTemp = Server.MapPath("~/upload/" + _Attachment.folderName + "/temp/");

                utils.validateFolder(filePathMain);
                utils.validateFolder(filePathThumbnail);
                utils.validateFolder(filePathTemp);

                // The raw upload goes to temp first. The display copy is resized from it with 400
                // as the size argument, and the thumbnail is cropped from that display copy with
                // 383 and 264, so these three calls must run in this order.
                e.File.SaveAs(filePathTemp + _Attachment.fileName);

                utils.ResizeImage(filePathTemp + _Attachment.fileName, filePathMain, _Attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(filePathMain + _Attachment.fileName, filePathThumbnail, _Attachment.fileName, 383, 264, false);

                // After SavePageFormValues, a row with a recId is updated and removed from the
                // session. Otherwise it is inserted and the new recId is kept on the object.
                SavePageFormValues(ref _Attachment);
                if (_Attachment.recId > 0)
                {
                    if (_Attachment.moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        xData.UpdateTyped("recId", _Attachment.recId.ToString(), typeof(oAttachment), _Attachment, "pal_", true);
                    }
                    else
                    {
                        xData.UpdateTyped("recId", _Attachment.recId.ToString(), typeof(oAttachment), _Attachment, "pal_", false);
                    }
                    utils.disposeSession("Attachment");
                }
                else
                {
                    if (_Attachment.moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        _Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _Attachment, "pal_", true);
                    }
                    else
                    {
                        _Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _Attachment, "pal_", false);
                    }
                }
                // Save becomes usable once at least one file has been stored.
                btnSave.Enabled = true;
                btnSave.CssClass = "btn btn-info";


            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Document counterpart of radImageUpload_FileUploaded, with the same user check, history-note
    /// handling and update-or-insert flow. Here the type is File, Product and unlisted modules use
    /// "documents", and the file is saved unchanged straight into the folder root with no temp copy
    /// or resizing.
    /// </summary>
    protected void radDocUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment _Attachment = new oAttachment();

        try
        {
            if (!utils.verifySession("user"))
            {


                Response.Redirect("/home", false);
                return;
            }

            oUser _User = (oUser)Session["user"];

            if (utils.verifySession("entityId") && utils.verifySession("moduleId"))
            {
                if (utils.verifySession("Attachment")) { _Attachment = (oAttachment)Session["Attachment"]; }
                int iEntityId = 0;
                int iModuleId = 0;
                string sFilesFieldName = string.Empty;

                if (utils.verifySession("fieldNameFile")) { sFilesFieldName = Session["fieldNameFile"].ToString(); };
                if (HistorySurfaceItemId == 0)
                {
                    iModuleId = int.Parse(Session["moduleId"].ToString());
                    iEntityId = int.Parse(Session["entityId"].ToString());
                }
                else
                {
                    oNote _note = new oNote();
                    if (ViewState["newNote"] == null)
                    {
                        int sFieldRecId = 0;
                        foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName,isActive", sFilesFieldName + ",1", "", "pal_", false))
                        {
                            sFieldRecId = surfaceField.recId;
                        }
                        _note.caption = "New file(s) were added.";
                        _note.dateSaved = System.DateTime.Now;
                        _note.entityId = HistorySurfaceItemId;
                        _note.fieldName = sFieldRecId.ToString();
                        _note.isActive = true;
                        _note.moduleId = pNums.Module.SurfaceItems.GetHashCode();
                        _note.title = "File(s) added";
                        _note.typeId = 1;
                        _note.userIdSaved = _User.recId;
                        // The history note here is always saved with the false flag.
                        _note.recId = xData.SaveTyped("recId", typeof(oNote), _note, "pal_", false);
                        ViewState["newNote"] = _note;
                    }
                    else
                    {
                        _note = (oNote)ViewState["newNote"];
                    }

                    Session["note"] = _note;
                    iModuleId = (int)pNums.Module.Notes;
                    iEntityId = _note.recId;
                }

                _Attachment.entityId = iEntityId;
                _Attachment.moduleId = iModuleId;
                _Attachment.fieldName = sFilesFieldName;
                _Attachment.typeId = pNums.AttachmentType.File.GetHashCode();

                int userId = _User.recId;
                if (_Attachment.recId > 0)
                {
                    _Attachment.userIdUpdated = userId;
                    _Attachment.dateUpdated = DateTime.Now;
                }
                else
                {
                    _Attachment.userIdSaved = userId;
                    _Attachment.dateSaved = DateTime.Now;
                }

                switch ((pNums.Module)System.Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId))
                {
                    case pNums.Module.Product:
                        _Attachment.folderName = "documents";
                        break;
                    case pNums.Module.SurfaceItems:
                        if (!utils.verifySession("surfaceItem"))
                        {
                            Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", iEntityId.ToString(), "", "pal_", false)[0];
                        }
                        if (!utils.verifySession("surface"))
                        {
                            Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];
                        }
                        string path = "surface/";
                        path += ((oSurface)Session["surface"]).recId.ToString();
                        path += "/";
                        path += ((oSurfaceItem)Session["surfaceItem"]).recId.ToString();
                        _Attachment.folderName = path;
                        break;
                    case pNums.Module.Notes:
                        if (utils.verifySession("note"))
                        {
                            path = "note/";
                            path += ((oNote)Session["note"]).recId.ToString();
                            _Attachment.folderName = path;
                        }
                        break;
                    case pNums.Module.Tasks:
                        if (utils.verifySession("task"))
                        {
                            path = "task/";
                            path += ((oTask)Session["task"]).recId.ToString();
                            _Attachment.folderName = path;
                            _Attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                        }
                        break;
                    default:
                        _Attachment.folderName = "documents";
                        break;
                }

                // The Path helpers split on the last dot: "Minutes.final.docx" gives the display
                // "Minutes.final" and the extension ".docx". A name with no dot gives an empty
                // extension.
                _Attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
                _Attachment.fileName = _Attachment.entityId + "_" + utils.RandomString(9, true) + Path.GetExtension(e.File.FileName);
                // Documents sit directly in the folder, not in a file subfolder. ItemDataBound and
                // the download handler fall back to this location when no file-subfolder copy
                // exists.
                string filePath = Server.MapPath("~/upload/" + _Attachment.folderName + "/");

                utils.validateFolder(filePath);
                e.File.SaveAs(filePath + _Attachment.fileName);

                SavePageFormValues(ref _Attachment);
                if (_Attachment.recId > 0)
                {
                    if (_Attachment.moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        xData.UpdateTyped("recId", _Attachment.recId.ToString(), typeof(oAttachment), _Attachment, "pal_", true);
                    }
                    else
                    {
                        xData.UpdateTyped("recId", _Attachment.recId.ToString(), typeof(oAttachment), _Attachment, "pal_", false);

                    }
                    utils.disposeSession("Attachment");
                }
                else
                {
                    if (_Attachment.moduleId == pNums.Module.Tasks.GetHashCode())
                    {
                        _Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _Attachment, "pal_", true);
                    }
                    else
                    {
                        _Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _Attachment, "pal_", false);
                    }
                }
                btnSave.Enabled = true;
                btnSave.CssClass = "btn btn-info";

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Builds the HTML for each row's divAttachmentLink. Rows without lnkEdit or divAttachmentLink,
    /// such as headers and footers, are skipped. The attachment is re-read by the recId in
    /// lnkEdit's CommandArgument and the saver's name is looked up. The div then gets either a file
    /// icon link or an image thumbnail that opens a modal preview.
    /// </summary>
    protected void rptAttachments_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            LinkButton lnkEdit = e.Item.FindControl("lnkEdit") as LinkButton;
            HtmlGenericControl divAttachmentLink = e.Item.FindControl("divAttachmentLink") as HtmlGenericControl;

            if (lnkEdit != null && divAttachmentLink != null)
            {
                oAttachment _Attachment = new oAttachment();
                // Task attachments need the true flag, as elsewhere; without a moduleId in session
                // the flag is false.
                bool isTask = utils.verifySession("moduleId") && int.Parse(Session["moduleId"].ToString()) == pNums.Module.Tasks.GetHashCode();
                foreach (oAttachment attachment in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", lnkEdit.CommandArgument, "", "pal_", isTask))
                {
                    _Attachment = attachment;
                    break;
                }

                StringBuilder sb = new StringBuilder();

                string userName = "";
                foreach (ovUserShared _user in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", _Attachment.userIdSaved.ToString(), "", "pal_", false))
                {
                    userName = _user.name;
                    break;
                }


                string fullPath = "";
                string publicPath = "";


                string RenderItems = "";
                // The caption shows the saver and the date as formatted by utils.fixDate. When no
                // user record is found, the name part is empty.
                string thumbnailText = "(" + userName + " - " + utils.fixDate(_Attachment.dateSaved) + ")";

                if (_Attachment.typeId == pNums.AttachmentType.File.GetHashCode())
                {
                    fullPath = Server.MapPath("~/upload/" + _Attachment.folderName + "/file/" + _Attachment.fileName);
                    publicPath = _Attachment.sourcePath + "/upload/" + _Attachment.folderName + "/file/" + _Attachment.fileName;
                    // Replace removes every "/file" in the public path, so
                    // "/upload/task/3/file/42_x.pdf" becomes "/upload/task/3/42_x.pdf", the root
                    // location where radDocUpload_FileUploaded saves documents.
                    if (!File.Exists(fullPath))
                    {
                        fullPath = fullPath.Replace("/file", "");
                        publicPath = publicPath.Replace("/file", "");
                    }

                    // Within surface items, ReviewerBEnglish sees only the icon with no link.
                    // Other roles, and every other module, get a link that opens the file in a new
                    // tab, with the URL attribute-encoded.
                    if (utils.verifySession("entityId") && utils.verifySession("moduleId") && int.Parse(Session["moduleId"].ToString()) == pNums.Module.SurfaceItems.GetHashCode())
                    {
                        if (int.Parse(Session["moduleId"].ToString()) == pNums.Module.SurfaceItems.GetHashCode())
                        {

                            if (GetSubjectResourceRole() == examNums.SubjectResourceRole.ReviewerBEnglish.GetHashCode())
                            {
                                RenderItems = "<itemtemplate><i class=\"" + GetFileIconClass(publicPath) + "\"></i></itemtemplate>";
                            }
                            else
                            {
                                RenderItems = "<a href=\"" + HttpUtility.HtmlAttributeEncode(publicPath) + "\" target=\"_blank\"><itemtemplate><i class=\"" + GetFileIconClass(publicPath) + "\"></i></itemtemplate></a>";
                            }
                        }
                    }
                    else
                    {
                        RenderItems = "<a href=\"" + HttpUtility.HtmlAttributeEncode(publicPath) + "\" target=\"_blank\"><itemtemplate><i class=\"" + GetFileIconClass(publicPath) + "\"></i></itemtemplate></a>";
                    }

                }
                else
                {
                    fullPath = Server.MapPath("~/upload/" + _Attachment.folderName + "/image/" + _Attachment.fileName);
                    publicPath = _Attachment.sourcePath + "/upload/" + _Attachment.folderName + "/image/" + _Attachment.fileName;
                    // Image rows carry data attributes for the #image-preview modal, with the
                    // title and caption attribute-encoded. The thumbnail source comes from
                    // GetImage, and the full image path points at the image subfolder.
                    RenderItems = "<a class=\"palette-preview \" href=\"#\" data-toggle=\"modal\" data-title=\"" + HttpUtility.HtmlAttributeEncode(_Attachment.display) + "\" data-caption=\"" + HttpUtility.HtmlAttributeEncode(thumbnailText) + "\" data-target=\"#image-preview\" data-image=\"" + publicPath + "\"><itemtemplate><img style=\"max-height: 50px;\" class=\"img-thumbnail\" src=\"" + GetImage(_Attachment.sourcePath, _Attachment.folderName, _Attachment.fileName, _Attachment.typeId) + "\" /></itemtemplate></a>";

                }

                sb.AppendLine(RenderItems);

                // InnerHtml replaces the div's content, so each row shows exactly this one
                // fragment.
                divAttachmentLink.InnerHtml = sb.ToString();

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sets edit and remove visibility as each row is created, which also happens when rows are
    /// rebuilt from ViewState on postback. Nothing here sets Visible back to true, so a link hidden
    /// by any rule stays hidden.
    /// </summary>
    protected void rptAttachments_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
        LinkButton lnkEdit = e.Item.FindControl("lnkEdit") as LinkButton;
        LinkButton lnkRemove = e.Item.FindControl("lnkRemove") as LinkButton;
        // The ReviewerBEnglish, Initiator and Grader roles lose both links; a role of 0 changes
        // nothing here.
        int eRole = GetSubjectResourceRole();
        if (eRole == examNums.SubjectResourceRole.ReviewerBEnglish.GetHashCode())
        {
            if (lnkEdit != null)
            { lnkEdit.Visible = false; }
            if (lnkRemove != null)
            { lnkRemove.Visible = false; }
        }
        else if (eRole == examNums.SubjectResourceRole.Initiator.GetHashCode() || eRole == examNums.SubjectResourceRole.Grader.GetHashCode())
        {
            if (lnkEdit != null)
            {
                lnkEdit.Visible = false;
            }
            if (lnkRemove != null)
            {
                lnkRemove.Visible = false;
            }
        }
        
        if (lnkRemove != null)
        {
            // Regardless of role, remove requires a user type of at least author.
            if (handler.ReturnUser().userType < pNums.UserType.author.GetHashCode()) { lnkRemove.Visible = false; }
        }


        // The surface rules match BindAttachmentData: HelpGuides needs alpha or above, and
        // NonofficialLanguagePapers needs author or above and also excludes students. The cached
        // surface is checked whenever it is in the session, whatever the current module is.
        if (utils.verifySession("surface"))
        {
            oSurface _Surface = (oSurface)Session["surface"];
            int iUserTypeId = 0;
            bool hasRestriction = false;
            bool hasExclusion = false;
            switch (_Surface.name)
            {
                case "HelpGuides":
                    hasRestriction = true;
                    iUserTypeId = pNums.UserType.alpha.GetHashCode();
                    break;
                case "NonofficialLanguagePapers":
                    hasRestriction = true;
                    hasExclusion = true;
                    iUserTypeId = pNums.UserType.author.GetHashCode();
                    break;
            }

            if (hasRestriction)
            {
                if (lnkEdit != null)
                {
                    if (handler.ReturnUser().userType < iUserTypeId) { lnkEdit.Visible = false; }
                    if (hasExclusion)
                    {
                        if (handler.ReturnUser().userType == pNums.UserType.student.GetHashCode()) { lnkEdit.Visible = false; }
                    }
                }

                if (lnkRemove != null)
                {
                    if (handler.ReturnUser().userType < iUserTypeId) { lnkRemove.Visible = false; }
                    if (hasExclusion)
                    {
                        if (handler.ReturnUser().userType == pNums.UserType.student.GetHashCode()) { lnkRemove.Visible = false; }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Sends a LoadNotesList command up the control tree with RaiseBubbleEvent, so a containing
    /// control that handles bubbled events can return to its notes list. This control changes no
    /// state of its own here.
    /// </summary>
    protected void btnBackToNotes_Click(object sender, EventArgs e)
    {
        try
        {
            CommandEventArgs eventArgs = new CommandEventArgs("LoadNotesList", "");
            this.RaiseBubbleEvent(null, eventArgs);
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
