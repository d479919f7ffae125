// Stand-in for Telerik's commercial RadEditor (Telerik.Web.UI), which cannot be had here.
// It renders a <textarea>; the posted text comes back as Content.
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadEditor : WebControl, IPostBackDataHandler
    {
        /// <summary>The HTML being edited (kept in view state, replaced by the posted text).</summary>
        public string Content
        {
            get { return (string)ViewState["Content"] ?? ""; }
            set { ViewState["Content"] = value ?? ""; }
        }

        public string Skin { get; set; } = "";
        public string ToolsFile { get; set; } = "";
        public string EditModes { get; set; } = "";

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Textarea; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, "15");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Content));
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Content)
                return false;
            Content = posted;
            return true;
        }

        public void RaisePostDataChangedEvent() { }
    }
}
