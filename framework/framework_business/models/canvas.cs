// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// compositeHandler reads the children of a composite's canvas as the rows whose parentId equals
/// that canvasId and whose isActive is 1, ordered by sequence, and writes each child's display and
/// summary, HTML-encoded, into the composite control.
/// </summary>
[Serializable]
public class oCanvas
{
    public int recId { get; set; }
    public int parentId { get; set; }
    public bool isActive { get; set; }
    /// <summary>
    /// sequence alone orders the children in a composite; that query gives equal sequences no
    /// tie-break.
    /// </summary>
    public int sequence { get; set; }
    public string display { get; set; } = "";
    public string name { get; set; } = "";
    public string description { get; set; } = "";
    public string externalPath { get; set; } = "";
    /// <summary>
    /// summary is HTML-encoded when written into a composite, so markup stored here shows there as
    /// text.
    /// </summary>
    public string summary { get; set; } = "";
    public bool isSummary { get; set; }
    public string seoAnalyticsCode { get; set; } = "";
    public string seoDescription { get; set; } = "";
    public string seoKeywords { get; set; } = "";
    public string seoTitle { get; set; } = "";
    public bool isExternal { get; set; }
    public bool isVisible { get; set; }
    public bool isVisibleFooter { get; set; }
    public bool isComposite { get; set; }
    public bool isDefaultToForm { get; set; }
    public bool isRightAligned { get; set; }
    public bool isAccessible { get; set; }
    public bool isPanelShown { get; set; }
    public bool isSecureLandingPage { get; set; }
    public bool hideNavigation { get; set; }
    public bool isRestricted { get; set; }
    public string userTypes { get; set; } = "";
    public string customUsers { get; set; } = "";
    public DateTime dateCreated { get; set; } = new DateTime(1900, 1, 1);
    public DateTime dateUpdated { get; set; } = new DateTime(1900, 1, 1);
}

[Serializable]
public class oCanvasMetaData
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public bool isActive { get; set; }
    public int sequence { get; set; }
}

/// <summary>
/// name becomes the output file name and, with each char that is not a letter or digit turned to
/// '_', part of the class name; e.g. name "My Page" with canvasId 12 gives
/// controls_composite_My_Page_12. An empty name makes BuildCompositeTemplate return false.
/// </summary>
[Serializable]
public class oComposite
{
    public int recId { get; set; }
    /// <summary>
    /// canvasId is written into the generated code in place of "canvasId = 0;" and is also the
    /// parentId whose active canvases are listed as children.
    /// </summary>
    public int canvasId { get; set; }
    public string name { get; set; } = "";
    public string composite { get; set; } = "";
    public DateTime dateCreated { get; set; } = new DateTime(1900, 1, 1);
}

[Serializable]
public class oFileExplorerConfig
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public int roleView { get; set; }
    public int roleAdd { get; set; }
    public int roleDelete { get; set; }
    public int maxFileSize { get; set; }
    public bool allowPaging { get; set; }
    public int pageSize { get; set; }
}

[Serializable]
public class oPageTemplate
{
    public int recId { get; set; }
    public string name { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oPromotion
{
    public int recId { get; set; }
    public string title { get; set; } = "";
    public bool isActive { get; set; }
}
