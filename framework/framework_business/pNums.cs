namespace framework_business
{
    /// <summary>Enums of the platform. Each value equals the recId of the seed row it names (db/*.sql).</summary>
    public static class pNums
    {
        /// <summary>pal_UserType.recId. Larger = more rights; types below Installation are the mimic types.</summary>
        public enum UserType { Basic = 1, AffiliateCustomer = 2, author = 3, student = 4, alpha = 5, SiteAdministrator = 6, Installation = 7 }

        /// <summary>pal_Module.recId (0 is the "choose a module" placeholder, so never used).</summary>
        public enum Module
        {
            Users = 1, content = 2, Surface = 3, report = 4, Campaigns = 5, surface = 6, promotion = 7, pageTemplate = 8,
            internalFileExplorer = 9, Product = 10, SurfaceItems = 11, Notes = 12, Tasks = 13, Medical = 14, ImageMap = 15,
            ConfidentialNotes = 16, Signature = 63, Drawing = 64
        }

        /// <summary>pal_SurfaceFieldType.recId.</summary>
        public enum FieldType
        {
            Tab = 1, Group = 2, Text = 3, Integer = 4, Decimal = 5, DropDown = 6, Date = 7, CheckBox = 8, RadioButtonList = 9,
            Button = 10, Grid = 11, FileUpload = 12, SurfaceLookup = 13, Calculated = 14, Image = 15, Wizard = 16, ListBox = 17,
            Content = 18, Html = 19, TextArea = 20, Gallery = 21, Map = 22, Link = 23, Composite = 24, Time = 25, CheckBoxList = 26,
            Location = 27, Control = 28, Label = 29, SurfaceLink = 30, MediSwitchMsv = 31, ParentSurfaceItemId = 32,
            TextNoTag = 33, RichText = 34, Checkbox = 35, DropList = 36, Radio = 37, YesNo = 38, EmailAddress = 39,
            LabelOnly = 40, Range = 41, Numeric = 42, Money = 43
        }

        /// <summary>pal_SurfaceActionType.recId.</summary>
        public enum ActionType { Copy = 1, Condition = 2, Calculation = 3, Secure = 4, Visible = 5, Sum = 6, TextColour = 7, Aggregation = 8 }

        public enum AttachmentType { Image = 1, File = 2 }

        /// <summary>pal_Template.templateTypeId.</summary>
        public enum TemplateType { ContentTemplate = 2, EmailTemplate = 3 }

        public enum ReportFieldType { SM = 1 }
    }
}
