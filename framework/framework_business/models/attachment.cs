// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// Strings start as "" and dates at a fixed default, so a freshly built attachment has no null
/// members, and its isActive starts false, leaving it inactive until set.
/// </summary>
[Serializable]
public class oAttachment
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int typeId { get; set; }
    public string fieldName { get; set; } = "";
    public string fileName { get; set; } = "";
    public string folderName { get; set; } = "";
    public string sourcePath { get; set; } = "";
    public string display { get; set; } = "";
    /// <summary>
    /// The queries shown for other models filter rows by isActive = 1, so a row saved with this
    /// flag false is left out of such lists.
    /// </summary>
    public bool isActive { get; set; }
    public int sequence { get; set; }
    public int userIdSaved { get; set; }
    /// <summary>
    /// Both audit dates start at the initialiser's fixed value, not DateTime.MinValue, so an unset
    /// date is recognised by equality to that default.
    /// </summary>
    public DateTime dateSaved { get; set; } = new DateTime(1900, 1, 1);
    public int userIdUpdated { get; set; }
    public DateTime dateUpdated { get; set; } = new DateTime(1900, 1, 1);
}

[Serializable]
public class oNote
{
    public int recId { get; set; }
    public string title { get; set; } = "";
    public string caption { get; set; } = "";
    public DateTime dateSaved { get; set; } = new DateTime(1900, 1, 1);
    public int entityId { get; set; }
    public string fieldName { get; set; } = "";
    public bool isActive { get; set; }
    public int moduleId { get; set; }
    public int typeId { get; set; }
    public int userIdSaved { get; set; }
}

[Serializable]
public class oTask
{
    public int recId { get; set; }
    public string name { get; set; } = "";
}

[Serializable]
public class oTaskHistory
{
    public int recId { get; set; }
    public int taskId { get; set; }
}

[Serializable]
public class oProduct
{
    public int recId { get; set; }
    public string display { get; set; } = "";
    public string fileName { get; set; } = "";
}

/// <summary>
/// Carries only recId and name, with no isActive flag, so it cannot be filtered by the isActive = 1
/// criteria the shown queries use.
/// </summary>
[Serializable]
public class ovUserShared
{
    public int recId { get; set; }
    public string name { get; set; } = "";
}
