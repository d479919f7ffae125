// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

[Serializable]
public class oContent
{
    public int recId { get; set; }
    public string title { get; set; } = "";
    public string contentHTML { get; set; } = "";
    public bool isActive { get; set; }
    public int sequence { get; set; }
}
