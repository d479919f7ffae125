/*
 * Appends error reports to a shared log file under App_Data, one block per call holding a
 * timestamp, the source and method, the context object's type and text, and the exception text.
 * Nothing is written when logError is false. A single static lock serializes the writes, and any
 * failure while logging is swallowed.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace framework_library
{
    public static class exception
    {
        private static readonly object logLock = new object();

        /// <summary>Appends the error to ~/App_Data/errors.log. Never throws.</summary>
        public static void HandleException(string source, string methodName, Exception ex, object context, bool logError)
        {
            if (!logError)
                return;
            try
            {
                // When MapPath gives null, the path falls back to App_Data beside the AppDomain
                // base folder.
                string path = HostingEnvironment.MapPath("~/App_Data/errors.log")
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "errors.log");
                Directory.CreateDirectory(Path.GetDirectoryName(path));

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + source + " " + methodName);
                sb.AppendLine("context: " + (context == null ? "" : context.GetType().Name + " " + context));
                sb.AppendLine(ex == null ? "(no exception)" : ex.ToString());
                sb.AppendLine();
                // The lock keeps concurrent requests from interleaving or colliding on the one
                // file.
                lock (logLock)
                    File.AppendAllText(path, sb.ToString());
            }
            catch
            {
                // logging must never break the caller
            }
        }
    }
}
