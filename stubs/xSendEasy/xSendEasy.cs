// Stand-in for the xSendEasy SMS gateway client, which sends texts through an outside service that
// cannot be reached here. Each message is written as a file to an outbox folder (appSetting "smsOutbox",
// default ~/App_Data/sms) instead of being sent.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Hosting;

public static class xSendEasy
{
    public const int ErrorNoNumber = -1;
    public const int ErrorNoMessage = -2;

    private static long lastId = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

    /// <summary>Sends one message; the message id (positive) or a negative error code.
    /// The six options of the gateway (sender id, reference, schedule, ...) are not used here.</summary>
    public static long SendSMS(string userName, string password, string number, string message,
        string option1, string option2, string option3, string option4, string option5, string option6)
    {
        if (string.IsNullOrWhiteSpace(number))
            return ErrorNoNumber;
        if (string.IsNullOrWhiteSpace(message))
            return ErrorNoMessage;
        return Write(userName, number.Trim(), message);
    }

    /// <summary>Sends the message to every number; the count sent, or a negative error code (then none is sent).</summary>
    public static int SendSMSBatch(string userName, string password, string[] numbers, string message,
        string option1, string option2, string option3, string option4, string option5, string option6)
    {
        if (numbers == null || numbers.Length == 0 || numbers.Any(string.IsNullOrWhiteSpace))
            return ErrorNoNumber;
        if (string.IsNullOrWhiteSpace(message))
            return ErrorNoMessage;
        foreach (string number in numbers)
            Write(userName, number.Trim(), message);
        return numbers.Length;
    }

    /// <summary>The text of an error code.</summary>
    public static string ReturnErrorDetail(int code)
    {
        switch (code)
        {
            case ErrorNoNumber: return "No mobile number was given (error " + code + ").";
            case ErrorNoMessage: return "No message text was given (error " + code + ").";
            default: return "Unknown error " + code + ".";
        }
    }

    private static long Write(string userName, string number, string message)
    {
        string folder = ConfigurationManager.AppSettings["smsOutbox"];
        if (string.IsNullOrEmpty(folder))
            folder = "~/App_Data/sms";
        if (!Path.IsPathRooted(folder))
            folder = HostingEnvironment.MapPath("~/" + folder.TrimStart('~', '/'))
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder.TrimStart('~', '/'));
        Directory.CreateDirectory(folder);

        long id = Interlocked.Increment(ref lastId);
        string text = "Id: " + id + "\r\nFrom: " + userName + "\r\nTo: " + number + "\r\nDate: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n\r\n" + message;
        File.WriteAllText(Path.Combine(folder, id + ".txt"), text, new UTF8Encoding(false));
        return id;
    }
}
