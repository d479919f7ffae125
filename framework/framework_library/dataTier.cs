using System.Data.SqlClient;

namespace framework_library
{
    public static class dataTier
    {
        public static class CommandMethods
        {
            /// <summary>A new command for a caller that hands it on (the schema reads take their own connection).</summary>
            public static SqlCommand BeginSQLCommand()
            {
                return new SqlCommand();
            }

            /// <summary>Closes the command's connection, if any, and disposes the command.</summary>
            public static void CompleteSQLCommand(ref SqlCommand command)
            {
                if (command == null)
                    return;
                if (command.Connection != null)
                    command.Connection.Close();
                command.Dispose();
                command = null;
            }
        }
    }
}
