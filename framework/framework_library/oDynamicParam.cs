using System;

namespace framework_library
{
    /// <summary>A named stored-procedure parameter: paramDisplayName is the name without @, paramObject the value.</summary>
    [Serializable]
    public class oDynamicParam
    {
        public string paramDisplayName { get; set; } = "";
        public object paramObject { get; set; }
    }
}
