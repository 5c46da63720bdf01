// Stand-in for SQL Server (not the real server): rewrites the T-SQL that SyncDhis2ElmisOrders and its
// schema use into SQLite's dialect, so that the System.Data.SqlClient stand-in can run it on SQLite.
namespace System.Data.SqlClient
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\[LANDAVEL_IFS\]\.\[dbo\]\.|\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bTRUNCATE\s+TABLE\b", "DELETE FROM", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bEXEC(UTE)?\s+(\w+)", "INSERT INTO $2 VALUES (0)", RegexOptions.IgnoreCase);
            // SQL Server's default collation: text compares ignoring case and trailing spaces.
            if (Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase))
                sql = Regex.Replace(sql, @"\bN?(VAR)?CHAR\s*\(\s*(\d+|MAX)\s*\)", "$0 COLLATE TSQL", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            // A procedure becomes a view whose INSTEAD OF INSERT trigger holds the body: EXEC inserts into it.
            sql = Regex.Replace(sql, @"\bCREATE\s+PROC(EDURE)?\s+(\w+)\s+AS\s+BEGIN\b(.*)\bEND\s*;?\s*$",
                "CREATE VIEW $2 AS SELECT 0 AS run; CREATE TRIGGER $2_exec INSTEAD OF INSERT ON $2 BEGIN $3 END;",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return Functions(Top(sql));
        }

        // SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, at the end of that SELECT.
        static string Top(string sql)
        {
            Match top = Regex.Match(sql, @"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (!top.Success)
                return sql;
            int end = Scan(sql, top.Index + top.Length, null);
            return Top(sql.Substring(0, top.Index) + "SELECT" + top.Groups[1].Value + " " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                + " LIMIT " + top.Groups[2].Value + sql.Substring(end));
        }

        // CONVERT(DATE, x), CONVERT(VARCHAR, x, 105), LEFT(x, n) and RIGHT(x, n) in SQLite's functions.
        static string Functions(string sql)
        {
            Match call = Regex.Match(sql, @"\b(CONVERT|LEFT|RIGHT)\s*\(", RegexOptions.IgnoreCase);
            if (!call.Success)
                return sql;
            var args = new List<string>();
            int end = Scan(sql, call.Index + call.Length, args);
            for (int i = 0; i < args.Count; i++)
                args[i] = Functions(args[i]).Trim();
            string name = call.Groups[1].Value.ToUpperInvariant();
            string function = name == "LEFT" ? "substr(" + args[0] + ", 1, " + args[1] + ")"
                : name == "RIGHT" ? "substr(" + args[0] + ", -(" + args[1] + "))"
                : args[0].ToUpperInvariant() == "DATE" ? "date(" + args[1] + ")"
                : "strftime('%d-%m-%Y', " + args[1] + ")";
            return sql.Substring(0, call.Index) + function + Functions(sql.Substring(end + 1));
        }

        // From start, the index of the first ')' , ';' or end outside quotes and inner parentheses;
        // with args, the comma-separated pieces up to it.
        static int Scan(string sql, int start, List<string> args)
        {
            int depth = 0, piece = start, i = start;
            bool quoted = false;
            for (; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (quoted)
                    continue;
                else if (c == '(')
                    depth++;
                else if ((c == ')' && depth-- == 0) || (c == ';' && depth == 0))
                    break;
                else if (c == ',' && depth == 0 && args != null)
                {
                    args.Add(sql.Substring(piece, i - piece));
                    piece = i + 1;
                }
            }
            args?.Add(sql.Substring(piece, i - piece));
            return i;
        }
    }
}
