// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// Every string starts as "" and every date at the same fixed default, so a campaign built in code
/// and never saved has no nulls; its bool flags start false, making it neither active, recurring
/// nor a draft.
/// </summary>
[Serializable]
public class oCampaign
{
    public int recId { get; set; }
    public string campaignTitle { get; set; } = "";
    /// <summary>
    /// campaignType, messageType and interval are int ids here, while ovCampaignDetail carries the
    /// same three members as strings.
    /// </summary>
    public int campaignType { get; set; }
    public int messageType { get; set; }
    public string campaignBody { get; set; } = "";
    public int interval { get; set; }
    public bool isRecurring { get; set; }
    /// <summary>
    /// nextSend and lastSent start at the fixed default rather than DateTime.MinValue, so a
    /// campaign never sent shows that default until the values are set.
    /// </summary>
    public DateTime nextSend { get; set; } = new DateTime(1900, 1, 1);
    public bool isActive { get; set; }
    public bool isDraft { get; set; }
    public DateTime lastSent { get; set; } = new DateTime(1900, 1, 1);
    public DateTime dateUpdated { get; set; } = new DateTime(1900, 1, 1);
    public DateTime dateSaved { get; set; } = new DateTime(1900, 1, 1);
    public int createdBy { get; set; }
    public int contactSourceSurface { get; set; }
    public string contactNumberField { get; set; } = "";
    public string contactNameField { get; set; } = "";
    public string filterField { get; set; } = "";
    public string filterValue { get; set; } = "";
}

[Serializable]
public class oCampaignRecipient
{
    public int recId { get; set; }
    public int campaignId { get; set; }
    public string recipientName { get; set; } = "";
    public string recipientNumber { get; set; } = "";
    public int surfaceItemId { get; set; }
    /// <summary>
    /// isIncluded defaults to false, so a recipient built in code stays excluded until it is set.
    /// </summary>
    public bool isIncluded { get; set; }
}

[Serializable]
public class oCampaignType
{
    public int recId { get; set; }
    public string campaignType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oCampaignInterval
{
    public int recId { get; set; }
    public string interval { get; set; } = "";
    public bool isActive { get; set; }
}

/// <summary>
/// The only class in this group with no recId, so no member identifies a row of its own; it is tied
/// to an item only by itemId.
/// </summary>
[Serializable]
public class oCampaignParcel
{
    public int messageType { get; set; }
    public string name { get; set; } = "";
    public string email { get; set; } = "";
    public string mobile { get; set; } = "";
    public int itemId { get; set; }
}

[Serializable]
public class oCalendarEvent
{
    public int recId { get; set; }
    public string subject { get; set; } = "";
    public int calendarId { get; set; }
    public string filterField { get; set; } = "";
    public string filterValue { get; set; } = "";
    public DateTime start { get; set; } = new DateTime(1900, 1, 1);
}

[Serializable]
public class oCalendarEventModule
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    /// <summary>
    /// entityNameField and entityMobileField are ints, so they hold ids rather than the field names
    /// that oCampaign.contactNameField and contactNumberField hold as strings.
    /// </summary>
    public int entityNameField { get; set; }
    public int entityMobileField { get; set; }
    public int entityId { get; set; }
}

[Serializable]
public class oCalendarEventContact
{
    public int recId { get; set; }
    public int calendarEventId { get; set; }
    /// <summary>
    /// isIncluded starts false here too, so a new contact is excluded until it is set.
    /// </summary>
    public bool isIncluded { get; set; }
    public int contactSurfaceItemId { get; set; }
    public string recipientName { get; set; } = "";
    public string recipientNumber { get; set; } = "";
}

/// <summary>
/// Mirrors oCampaign's listing members but holds campaignType, messageType and interval as strings,
/// so it cannot be copied back into oCampaign without converting those three.
/// </summary>
[Serializable]
public class ovCampaignDetail
{
    public int recId { get; set; }
    public string campaignTitle { get; set; } = "";
    public string campaignType { get; set; } = "";
    public string messageType { get; set; } = "";
    public string interval { get; set; } = "";
    public DateTime nextSend { get; set; } = new DateTime(1900, 1, 1);
    public DateTime lastSent { get; set; } = new DateTime(1900, 1, 1);
    public bool isDraft { get; set; }
    public bool isActive { get; set; }
    public int recipients { get; set; }
}

[Serializable]
public class ovCampaignLog
{
    public int recId { get; set; }
    public int campaignId { get; set; }
    public string campaignTitle { get; set; } = "";
    public string messageType { get; set; } = "";
    public DateTime lastSent { get; set; } = new DateTime(1900, 1, 1);
    public int recipients { get; set; }
}
