/*
 * Sends an HTML mail built from an oEmail: addresses are split on commas and semicolons, the body
 * is reduced to 7-bit text with numeric entities, and the SMTP settings come from configuration.
 * When the configured delivery method is a pickup directory, the folder is resolved to an absolute
 * path under the site and created before sending. Any exception is passed with the email to
 * exception.HandleException and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Web.Hosting;

namespace framework_library
{
    public static class communication
    {
        /// <summary>Sends an HTML mail with the settings of system.net/mailSettings. A pickup folder that is
        /// unset or relative is taken under the site (default ~/App_Data/mail). False when it fails.</summary>
        public static bool SendAnEmail(oEmail email, string displayName)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient())
                {
                    // A null display name becomes "", so the sender shows no name.
                    message.From = new MailAddress(email.fromAddress, displayName ?? "");
                    foreach (string address in SplitAddresses(email.toAddress))
                        message.To.Add(address);
                    foreach (string address in SplitAddresses(email.bccAddress))
                        message.Bcc.Add(address);
                    message.Subject = email.Subject;
                    message.Body = AsciiHtml(email.Body);
                    message.IsBodyHtml = true;
                    message.SubjectEncoding = Encoding.UTF8;

                    // Mono's SmtpClient reads only the network part of the settings: the pickup folder is read here
                    SmtpSection settings = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
                    if (settings != null && settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    {
                        string folder = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                        if (string.IsNullOrEmpty(folder))
                            folder = "~/App_Data/mail";
                        if (!Path.IsPathRooted(folder))
                            folder = HostingEnvironment.MapPath("~/" + folder.TrimStart('~', '/'))
                                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder.TrimStart('~', '/'));
                        // Creating a folder that already exists does nothing, so this can run on
                        // every send.
                        Directory.CreateDirectory(folder);
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        client.PickupDirectoryLocation = folder;
                    }
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("communication:", MethodBase.GetCurrentMethod().Name, ex, email, true);
                return false;
            }
        }

        /// <summary>The HTML with each non-ASCII character written as an entity, so the body goes as plain 7-bit text.</summary>
        private static string AsciiHtml(string html)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < (html ?? "").Length; i++)
            {
                if (html[i] < 128)
                    sb.Append(html[i]);
                else if (char.IsSurrogatePair(html, i))
                    sb.Append("&#" + char.ConvertToUtf32(html[i], html[++i]) + ";");
                else
                    sb.Append("&#" + (int)html[i] + ";");
            }
            return sb.ToString();
        }

        private static IEnumerable<string> SplitAddresses(string addresses)
        {
            // Empty pieces are dropped, so "a; b," gives two addresses and a null or blank field
            // adds none.
            return (addresses ?? "").Split(',', ';').Select(a => a.Trim()).Where(a => a != "");
        }
    }
}
