// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// dateSaved and dateUpdated start at the fixed default shared by the models, and isActive and
/// isPublic start false, so a report built in code is inactive and not public until set.
/// </summary>
[Serializable]
public class oReport
{
    public int recId { get; set; }
    public string name { get; set; } = "";
    public string display { get; set; } = "";
    public bool isActive { get; set; }
    public bool isPublic { get; set; }
    public bool enableAggregation { get; set; }
    public DateTime dateSaved { get; set; } = new DateTime(1900, 1, 1);
    public DateTime dateUpdated { get; set; } = new DateTime(1900, 1, 1);
    public int createdBy { get; set; }
    public int updatedBy { get; set; }
}

/// <summary>
/// sequence, isActive, isFilter and isGrouped repeat the like-named members of oSurfaceField.
/// </summary>
[Serializable]
public class oReportField
{
    public int recId { get; set; }
    public int reportId { get; set; }
    public string reportFieldName { get; set; } = "";
    public string reportFieldDisplay { get; set; } = "";
    public int reportFieldTypeId { get; set; }
    public int parentSurfaceId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceFieldId { get; set; }
    /// <summary>
    /// aggregationType is an int, so it holds an id, not the aggregateType text of
    /// oSurfaceGridAggregateType.
    /// </summary>
    public int aggregationType { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
    public bool isFilter { get; set; }
    public bool isGrouped { get; set; }
}

[Serializable]
public class oSurfaceGridAggregateType
{
    public int recId { get; set; }
    public string aggregateType { get; set; } = "";
    public bool isActive { get; set; }
}
