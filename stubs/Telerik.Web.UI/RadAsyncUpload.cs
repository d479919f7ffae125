// Stand-in for Telerik's commercial RadAsyncUpload (Telerik.Web.UI), which cannot be had here.
// It renders a plain <input type="file">; the files come with the form's next postback, and for each
// one FileUploaded is raised in OnLoad, i.e. before the postback's click events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file) { File = file; }
        public UploadedFile File { get; private set; }
    }

    public class UploadedFileCollection : List<UploadedFile> { }

    /// <summary>Texts of the control; markup sets them as Localization-Select.</summary>
    public class UploadLocalization
    {
        public string Select { get; set; } = "Select";
        public string Remove { get; set; } = "Remove";
        public string Cancel { get; set; } = "Cancel";
    }

    /// <summary>A file posted with the form.</summary>
    public class UploadedFile
    {
        private readonly HttpPostedFile posted;

        public UploadedFile(HttpPostedFile posted) { this.posted = posted; }

        /// <summary>The client's file name without any folder.</summary>
        public string FileName { get { return posted.FileName.Substring(posted.FileName.LastIndexOfAny(new[] { '/', '\\' }) + 1); } }
        public string ContentType { get { return posted.ContentType; } }
        public int ContentLength { get { return posted.ContentLength; } }
        public Stream InputStream { get { return posted.InputStream; } }
        public string GetName() { return FileName; }
        public string GetExtension() { return Path.GetExtension(FileName); }

        public void SaveAs(string fileName) { SaveAs(fileName, true); }

        public void SaveAs(string fileName, bool overwrite)
        {
            if (!overwrite && System.IO.File.Exists(fileName))
                throw new IOException("The file " + fileName + " already exists.");
            posted.InputStream.Position = 0;
            using (FileStream target = System.IO.File.Create(fileName))
                posted.InputStream.CopyTo(target);
        }
    }

    public class RadAsyncUpload : WebControl
    {
        private readonly UploadedFileCollection uploadedFiles = new UploadedFileCollection();

        public event FileUploadedEventHandler FileUploaded;

        public UploadLocalization Localization { get; } = new UploadLocalization();
        /// <summary>1 renders a single-file input; any other value lets several files be chosen.</summary>
        public int MaxFileInputsCount { get; set; }
        /// <summary>Largest file in bytes taken (0 = any).</summary>
        public long MaxFileSize { get; set; }
        /// <summary>Comma list of extensions taken, e.g. "jpg, png" (empty = any).</summary>
        public string AllowedFileExtensions { get; set; } = "";
        public bool AutoAddFileInputs { get; set; } = true;
        public string TargetFolder { get; set; } = "";
        public string TemporaryFolder { get; set; } = "";
        public string OnClientFileUploaded { get; set; } = "";
        public string OnClientFileSelected { get; set; } = "";
        public string Skin { get; set; } = "";

        /// <summary>The files posted to this control in this request (those it takes).</summary>
        public UploadedFileCollection UploadedFiles { get { return uploadedFiles; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            HttpFileCollection files = Page.Request.Files;
            string[] allowed = AllowedFileExtensions.Split(',').Select(x => "." + x.Trim().TrimStart('.').ToLowerInvariant()).Where(x => x != ".").ToArray();
            for (int i = 0; i < files.Count; i++)
            {
                HttpPostedFile posted = files[i];
                if (files.AllKeys[i] != UniqueID || posted == null || posted.FileName == "")
                    continue;
                UploadedFile file = new UploadedFile(posted);
                if ((allowed.Length > 0 && !allowed.Contains(file.GetExtension().ToLowerInvariant())) || (MaxFileSize > 0 && file.ContentLength > MaxFileSize))
                    continue;
                uploadedFiles.Add(file);
            }
            foreach (UploadedFile file in uploadedFiles)
                FileUploaded?.Invoke(this, new FileUploadedEventArgs(file));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page.Form != null)
                Page.Form.Enctype = "multipart/form-data";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (MaxFileInputsCount != 1)
                writer.AddAttribute("multiple", "multiple");
        }
    }

    /// <summary>Stand-in for Telerik's RadProgressManager: the progress display is not needed here, so it renders nothing.</summary>
    public class RadProgressManager : Control
    {
        public string Skin { get; set; } = "";
    }
}
