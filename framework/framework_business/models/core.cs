// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

/// <summary>
/// handler.ReturnUser gives a new oUser when no user is in the session, so callers then see recId 0
/// and empty strings; examHandler likewise looks up userId 0 for a null user.
/// </summary>
[Serializable]
public class oUser
{
    public int recId { get; set; }
    public string name { get; set; } = "";
    public string surname { get; set; } = "";
    public string email { get; set; } = "";
    public string tel { get; set; } = "";
    public string idNumber { get; set; } = "";
    public string vatNum { get; set; } = "";
    public string company { get; set; } = "";
    public string addressCompany { get; set; } = "";
    public string addressPhysical { get; set; } = "";
    public string addressPostal { get; set; } = "";
    public int userType { get; set; }
    public int mimicUserType { get; set; }
    public string customerCode { get; set; } = "";
    public bool isActive { get; set; }
    public bool isTermsAccepted { get; set; }
    public DateTime birthDate { get; set; } = new DateTime(1900, 1, 1);
    public bool isReset { get; set; }
    public string resetCode { get; set; } = "";
    public string password { get; set; } = "";
    public DateTime dateCreated { get; set; } = new DateTime(1900, 1, 1);
    public DateTime dateUpdated { get; set; } = new DateTime(1900, 1, 1);
    public bool isSetup { get; set; }
    public string modules { get; set; } = "";
}

[Serializable]
public class oCustomer
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string customer { get; set; } = "";
    public bool isActive { get; set; }
}

/// <summary>
/// Rows of pal_UserType, whose recIds are the pNums.UserType values; e.g. recId 6 is
/// SiteAdministrator and 7 is Installation.
/// </summary>
[Serializable]
public class oUserType
{
    public int recId { get; set; }
    public string userType { get; set; } = "";
    public bool isActive { get; set; }
    public int sequence { get; set; }
}

/// <summary>
/// Rows of pal_Module, keyed by the pNums.Module values; PublishSurfaceApp loads the row with recId
/// 3 (Surface) and builds from "~/controls/" + control, reading that file as markup and the same
/// path + ".cs" as code.
/// </summary>
[Serializable]
public class oModule
{
    public int recId { get; set; }
    public string module { get; set; } = "";
    public string path { get; set; } = "";
    public string control { get; set; } = "";
    public string objectName { get; set; } = "";
    public bool isActive { get; set; }
    public int sequence { get; set; }
    public bool isCanvas { get; set; }
    public bool isSurfaceField { get; set; }
    public bool isPicklist { get; set; }
}

/// <summary>
/// ReturnSetup caches the first row by recId in a static field shared by all requests; with no rows
/// it returns a new oSetup on each call and caches nothing.
/// </summary>
[Serializable]
public class oSetup
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string communicationEmail { get; set; } = "";
    public string sendingEmailName { get; set; } = "";
}

[Serializable]
public class oTemplate
{
    public int recId { get; set; }
    /// <summary>
    /// templateTypeId holds a pNums.TemplateType value: 2 for content templates, 3 for email
    /// templates.
    /// </summary>
    public int templateTypeId { get; set; }
    public string templateName { get; set; } = "";
    public string templateContent { get; set; } = "";
    public bool isActive { get; set; }
}
