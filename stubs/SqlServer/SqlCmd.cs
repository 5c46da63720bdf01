// Stand-in for sqlcmd: runs T-SQL scripts against a SQLite database file, batch by batch between GO lines.
// dotnet run --project stubs/SqlServer -- LANDAVEL_IFS.db script.sql...
namespace System.Data.SqlClient
{
    using System.IO;
    using System.Text.RegularExpressions;

    public static class SqlCmd
    {
        public static int Main(string[] args)
        {
            int failed = 0;
            foreach (string script in args[1..])
            {
                try
                {
                    RunScript(args[0], File.ReadAllText(script));
                }
                catch (SqlException e)
                {
                    Console.WriteLine(script + ": " + e.Message);
                    failed = 1;
                }
            }
            return failed;
        }

        public static void RunScript(string databaseFile, string script)
        {
            using (SqlConnection connection = new SqlConnection("Data Source=" + databaseFile))
            {
                connection.Open();
                // A GO line with a repeat count, which sqlcmd accepts, does not match here and
                // stays inside the batch.
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length > 0)
                        new SqlCommand(batch, connection).ExecuteNonQuery();
                }
            }
        }
    }
}
