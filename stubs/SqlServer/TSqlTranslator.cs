// Stand-in for SQL Server (not to be had on these machines): turns the T-SQL that the project
// and EF6 send into SQLite's dialect. Only the forms they use are translated; string literals are
// left as they are, and the rest passes through.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlTranslator
    {
        private const string Columns =
            "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table')";

        public static string Translate(string sql)
        {
            // CREATE or DROP SYMMETRIC KEY only adds or removes a row with the key's name in
            // sys_symmetric_keys, unlike SQL Server, which makes or drops a real key.
            Match key = Regex.Match(sql, @"^\s*(CREATE|DROP)\s+SYMMETRIC\s+KEY\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
            if (key.Success)
                return (key.Groups[1].Value.ToUpperInvariant() == "CREATE" ? "INSERT INTO sys_symmetric_keys (name) VALUES ('" : "DELETE FROM sys_symmetric_keys WHERE name = ('")
                    + key.Groups[2].Value + "')";

            string limit = null;
            var result = new StringBuilder(sql.Length);
            List<string> parts = SplitLiterals(sql);
            for (int i = 0; i < parts.Count; i++)
            {
                string part = parts[i];
                if (part.StartsWith("'"))
                {
                    result.Append(part);
                    continue;
                }
                if (i + 1 < parts.Count)
                    part = Regex.Replace(part, @"(?<![\w@#$])N$", "");
                // Only the first TOP found becomes a single LIMIT at the end of the whole
                // statement, unlike SQL Server, where each TOP limits its own SELECT.
                if (limit == null)
                {
                    Match top = Regex.Match(part, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s*", RegexOptions.IgnoreCase);
                    if (top.Success)
                    {
                        limit = top.Groups[1].Value;
                        part = part.Substring(0, top.Index) + "SELECT " + part.Substring(top.Index + top.Length);
                    }
                }
                part = Regex.Replace(part, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bINFORMATION_SCHEMA\.COLUMNS\b", Columns, RegexOptions.IgnoreCase);
                part = Regex.Replace(part, @"\bsys\.(symmetric_keys|databases)\b", "sys_$1", RegexOptions.IgnoreCase);
                result.Append(part);
            }
            string translated = result.ToString().TrimEnd(' ', '\t', '\r', '\n', ';');
            return limit == null ? translated : translated + " LIMIT " + limit;
        }

        /// <summary>Splits the SQL into string literals (with their quotes) and the text between them.</summary>
        private static List<string> SplitLiterals(string sql)
        {
            var parts = new List<string>();
            int start = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] != '\'')
                    continue;
                parts.Add(sql.Substring(start, i - start));
                int end = i + 1;
                while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'')))
                    end += sql[end] == '\'' ? 2 : 1;
                end = Math.Min(end + 1, sql.Length);
                parts.Add(sql.Substring(i, end - i));
                start = end;
                i = end - 1;
            }
            parts.Add(sql.Substring(start));
            return parts;
        }
    }
}
