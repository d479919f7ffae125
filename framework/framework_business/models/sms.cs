// Model classes (global namespace), mapped by xData to table pal_<name without leading o>.
using System;

[Serializable]
public class oSMSCredit
{
    public int recId { get; set; }
    public string customerCode { get; set; } = "";
    // Kept by the store (trigger on pal_SMSCreditLog; availableBalance = currentBalance - allocatedBalance): read, never written.
    [System.ComponentModel.ReadOnly(true)] public int currentBalance { get; set; }
    [System.ComponentModel.ReadOnly(true)] public int allocatedBalance { get; set; }
    [System.ComponentModel.ReadOnly(true)] public int availableBalance { get; set; }
    public int threshold { get; set; }
}

[Serializable]
public class oSMSCreditLog
{
    public int recId { get; set; }
    public string customerCode { get; set; } = "";
    public int qty { get; set; }
    public string reference { get; set; } = "";
    public DateTime transactionDate { get; set; } = new DateTime(1900, 1, 1);
    public int transactionType { get; set; }
    public int userId { get; set; }
}

[Serializable]
public class ovSMSCreditHistory
{
    public int recId { get; set; }
    public string customerCode { get; set; } = "";
    public DateTime transactionDate { get; set; } = new DateTime(1900, 1, 1);
    public int qty { get; set; }
    public string reference { get; set; } = "";
    public string type { get; set; } = "";
    public string user { get; set; } = "";
}
