// SQL Server stand-in: rewrites the T-SQL that EF6, Dapper and the POS programs send into PostgreSQL statements,
// only as far as these callers need. Identifiers are folded to lower case (the POS database is created unquoted);
// the original spelling of each bracketed name is kept to name the result columns.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        private static readonly HashSet<string> _keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "WITH", "SET", "BEGIN", "COMMIT", "ROLLBACK", "CREATE", "DROP", "ALTER", "TRUNCATE", "DECLARE", "VALUES"
        };

        public static List<string> Rewrite(string sql, Dictionary<string, string> parameters, out Dictionary<string, string> names)
        {
            names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var text = Tokens(sql, parameters, names);
            // Dropping the @@ROWCOUNT > 0 test leaves the rest of the condition to stand alone,
            // where SQL Server would also require the previous statement to have affected rows.
            text = Regex.Replace(text, @"@@ROWCOUNT\s*>\s*0\s+AND\s+", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bscope_identity\(\)", "lastval()", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\b(GETDATE\(\)|SYSDATETIME\(\)|CURRENT_TIMESTAMP)", "localtimestamp", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bDELETE\s+(?!FROM\b)(?=""|\w)", "DELETE FROM ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bAS\s+bit\)", "AS boolean)", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bAS\s+(datetime2?|smalldatetime)(\(\d+\))?\)", "AS timestamp)", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bAS\s+n?varchar\((max|\d+)\)\)", "AS text)", RegexOptions.IgnoreCase);
            var statements = new List<string>();
            foreach (var statement in Split(text))
            {
                var rewritten = Top(statement);
                // Any statement whose first word is not in _keywords, with or without EXEC,
                // becomes a call to a PostgreSQL function of that name, where SQL Server would run
                // a stored procedure; statements starting with other keywords such as MERGE or IF
                // fall into this case too.
                var call = Regex.Match(rewritten, @"^\s*(?:EXEC(?:UTE)?\s+)?(\w+)(\s+.*)?$", RegexOptions.Singleline);
                if (call.Success && !_keywords.Contains(call.Groups[1].Value))
                    rewritten = "SELECT * FROM " + call.Groups[1].Value + "(" + call.Groups[2].Value.Trim() + ")";
                statements.Add(rewritten);
            }
            return statements;
        }

        // Brackets to lower-case quoted names, N'' to '', parameters to literals.
        private static string Tokens(string sql, Dictionary<string, string> parameters, Dictionary<string, string> names)
        {
            var result = new StringBuilder();
            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'' && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]))))
                {
                    var start = c == '\'' ? i : i + 1;
                    var end = start + 1;
                    while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'')))
                        end += sql[end] == '\'' ? 2 : 1;
                    result.Append(sql, start, end - start + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    var end = sql.IndexOf(']', i);
                    var name = sql.Substring(i + 1, end - i - 1);
                    names[name] = name;
                    result.Append('"').Append(name.ToLowerInvariant()).Append('"');
                    i = end;
                }
                else if (c == '@' && i + 1 < sql.Length && sql[i + 1] == '@')
                {
                    result.Append("@@");
                    i++;
                }
                else if (c == '@')
                {
                    var end = i + 1;
                    while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
                        end++;
                    var name = sql.Substring(i + 1, end - i - 1);
                    result.Append(parameters.TryGetValue(name, out var literal) ? literal : sql.Substring(i, end - i));
                    i = end - 1;
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        // Statements end at ';' or where a new statement starts on a new line at the top level (EF's INSERT then SELECT).
        private static IEnumerable<string> Split(string text)
        {
            var depth = 0;
            var start = 0;
            var inString = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (!Scan(c, ref inString, ref depth))
                    continue;
                var newStatement = depth == 0 && c == '\n' && Regex.IsMatch(text.Substring(i + 1), @"^\s*(SELECT|INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase)
                    && !Regex.IsMatch(text.Substring(start, i - start), @"(UNION|ALL|EXCEPT|INTERSECT|\()\s*$", RegexOptions.IgnoreCase)
                    && text.Substring(start, i - start).Trim().Length > 0;
                if ((depth == 0 && c == ';') || newStatement)
                {
                    if (text.Substring(start, i - start).Trim().Length > 0)
                        yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (text.Substring(start).Trim().Length > 0)
                yield return text.Substring(start);
        }

        // Follows the parenthesis depth outside string literals; false for a character inside one.
        private static bool Scan(char c, ref bool inString, ref int depth)
        {
            if (c == '\'')
                inString = !inString;
            if (inString)
                return false;
            if (c == '(')
                depth++;
            else if (c == ')')
                depth--;
            return true;
        }

        // SELECT TOP (n) ... becomes SELECT ... LIMIT n at the end of the same query level.
        private static string Top(string statement)
        {
            var matches = Regex.Matches(statement, @"\bTOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            for (var m = matches.Count - 1; m >= 0; m--)
            {
                var match = matches[m];
                statement = statement.Remove(match.Index, match.Length);
                var depth = 0;
                var inString = false;
                var end = match.Index;
                for (; end < statement.Length; end++)
                {
                    if (Scan(statement[end], ref inString, ref depth) && depth < 0)
                        break;
                }
                statement = statement.Insert(end, " LIMIT " + match.Groups[1].Value + " ");
            }
            return statement;
        }
    }
}
