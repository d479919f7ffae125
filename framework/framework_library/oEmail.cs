using System;

/// <summary>An e-mail to send with communication.SendAnEmail. Addresses may hold several, split by , or ;</summary>
[Serializable]
public class oEmail
{
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
    public string fromAddress { get; set; } = "";
    public string toAddress { get; set; } = "";
    public string bccAddress { get; set; } = "";
}
