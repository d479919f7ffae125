// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// surfaceHandler uses recId to load the active fields and to create the published store, and name
/// as the generated .ascx file name and, with each non-word char turned to '_', as $NAME$; e.g.
/// "Patient Intake" gives Patient_Intake.
/// </summary>
[Serializable]
public class oSurface
{
    public int recId { get; set; }
    public string surface { get; set; } = "";
    public string name { get; set; } = "";
    public bool isActive { get; set; }
    public bool isModal { get; set; }
    public bool isPublished { get; set; }
    public bool isDefaultToForm { get; set; }
    public bool isWizzard { get; set; }
    public bool isComparable { get; set; }
    public int columnCount { get; set; }
    public bool isLinkedSurface { get; set; }
    public bool isDisableRequired { get; set; }
    public bool linkUser { get; set; }
    public bool isCapitalizeInput { get; set; }
    public int surfaceActionId { get; set; }
    public DateTime dateCreated { get; set; } = new DateTime(1900, 1, 1);
}

/// <summary>
/// BuildSurfaceAppTemplate reads the rows with this surfaceId and isActive 1, ordered by sequence
/// then recId, and FieldMarkup casts surfaceFieldTypeId to pNums.FieldType: Tab, Group, Wizard and
/// Label become headings or text, list types a select, and the rest an input.
/// </summary>
[Serializable]
public class oSurfaceField
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int parentId { get; set; }
    public int surfaceFieldTypeId { get; set; }
    /// <summary>
    /// surfaceFieldName is the input's name attribute and the key that the import matches column
    /// headers to, ignoring case; two data fields whose names differ only in case make ToDictionary
    /// throw there.
    /// </summary>
    public string surfaceFieldName { get; set; } = "";
    public string surfaceFieldDisplay { get; set; } = "";
    public bool isActive { get; set; }
    public bool isGrid { get; set; }
    public bool isGrouped { get; set; }
    public bool isFilter { get; set; }
    public bool required { get; set; }
    public bool isAutoPostback { get; set; }
    public bool defaultToCurrent { get; set; }
    /// <summary>
    /// isHidden only counts for the types that fall to the default case, which then get a hidden
    /// input; a hidden checkbox, textarea or select still renders.
    /// </summary>
    public bool isHidden { get; set; }
    public bool isHiddenFromWizzard { get; set; }
    public bool isHiddenFromView { get; set; }
    public bool isHiddenFromForm { get; set; }
    public bool isReadOnly { get; set; }
    public bool isUnique { get; set; }
    public bool isComparable { get; set; }
    public bool alternateView { get; set; }
    public bool isLabelHidden { get; set; }
    public bool isControlled { get; set; }
    public bool isOnNewLine { get; set; }
    public bool hasBottomBorder { get; set; }
    public bool hasFullBorder { get; set; }
    public bool enableBulkUpdate { get; set; }
    public bool isCurrency { get; set; }
    public bool isVerticalHeader { get; set; }
    public bool isCloneable { get; set; }
    public bool isCustomSource { get; set; }
    public int length { get; set; }
    public int sequence { get; set; }
    public int gridSequence { get; set; }
    public int accessLevel { get; set; }
    /// <summary>
    /// lookupCategory picks the oSurfaceLookup rows (categoryId equal to it, active, ordered by
    /// sequence) that fill the select of list-type fields.
    /// </summary>
    public int lookupCategory { get; set; }
    public int surfaceFieldSize { get; set; }
    public int labelSize { get; set; }
    public int contentId { get; set; }
    public int surfaceDateTypeId { get; set; }
    public int validationType { get; set; }
    public string defaultValue { get; set; } = "";
    public string placeholder { get; set; } = "";
    public string controlText { get; set; } = "";
    public string controlledValue { get; set; } = "";
    public string relationalSurface { get; set; } = "";
    public string relationalFields { get; set; } = "";
    public string relationalValues { get; set; } = "";
    public string relationalObject { get; set; } = "";
    public string relationalOrderBy { get; set; } = "";
    public string relationalWhere { get; set; } = "";
    public int actionType { get; set; }
    public int action { get; set; }
    public int actionSource { get; set; }
    public string actionValue { get; set; } = "";
}

/// <summary>
/// Rows of pal_SurfaceFieldType, whose recIds are the pNums.FieldType values.
/// </summary>
[Serializable]
public class oSurfaceFieldType
{
    public int recId { get; set; }
    public string surfaceFieldType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceLink
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int linkedSurfaceId { get; set; }
    public int filterField { get; set; }
    public string filterValue { get; set; } = "";
}

/// <summary>
/// Each active lookup becomes an option with its HTML-encoded display and no value attribute, so
/// the posted value is the display text itself; a leading empty option is always added before them.
/// </summary>
[Serializable]
public class oSurfaceLookup
{
    public int recId { get; set; }
    public int categoryId { get; set; }
    public string display { get; set; } = "";
    public string customCode { get; set; } = "";
    public bool isActive { get; set; }
    public bool wantsReason { get; set; }
    public int sequence { get; set; }
}

[Serializable]
public class oSurfaceLookupCategory
{
    public int recId { get; set; }
    public string lookupCategory { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceAction
{
    public int recId { get; set; }
    public string action { get; set; } = "";
    public bool isActive { get; set; }
    public int actionType { get; set; }
}

/// <summary>
/// Rows of pal_SurfaceActionType, keyed by the pNums.ActionType values; e.g. recId 3 is
/// Calculation.
/// </summary>
[Serializable]
public class oSurfaceActionType
{
    public int recId { get; set; }
    public string actionType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceDateType
{
    public int recId { get; set; }
    public string surfaceDateType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceFieldValidationType
{
    public int recId { get; set; }
    public string validationType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceSignatureConfig
{
    public int recId { get; set; }
    public int fieldId { get; set; }
    public bool includePhoto { get; set; }
    public string labelText { get; set; } = "";
    public string disclaimer { get; set; } = "";
    public string editRoles { get; set; } = "";
    public bool allowPhotoEdit { get; set; }
    public bool allowSignatureEdit { get; set; }
}

[Serializable]
public class oSurfaceDrawingConfig
{
    public int recId { get; set; }
    public int fieldId { get; set; }
    public string placeholder { get; set; } = "";
    public string placeHolderH { get; set; } = "";
    public string placeHolderW { get; set; } = "";
}

/// <summary>
/// ImportDataToSurface adds items through xData.AddSurfaceItem as a map from oSurfaceField.recId to
/// cell text, one item per DataTable row; with parentItemId 5, the ParentSurfaceItemId field's
/// entry becomes "5".
/// </summary>
[Serializable]
public class oSurfaceItem
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public bool isActive { get; set; }
}
/// <summary>
/// Values are fixed ints starting at 1, so the default 0 of an int member matches none of them.
/// </summary>
public enum enValidationTypes { NUMERIC = 1, EMAIL = 2, ALPHA = 3, ALPHANUMERIC = 4, DATE = 5 }
