// STAND-IN, part of "SQL Server on SQLite": rewrites the T-SQL forms that SQLite does not run
// (TOP, ISNULL, RIGHT, [dbo]., IDENTITY, N'...', EXEC of procedures, calls of functions) into SQLite's.
// Functions and procedures of the schema are kept here and inlined where they are called.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerOnSqlite
{
    internal static class TSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const char Mark = '\u0001';

        private static readonly ConcurrentDictionary<string, Routine> routines = new ConcurrentDictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);

        private class Routine
        {
            public string[] Parameters;
            public string Body;
            public bool IsProcedure;
        }

        /// <summary>
        /// Keeps a CREATE FUNCTION or CREATE PROCEDURE batch; false for any other batch.
        /// </summary>
        public static bool Define(string batch)
        {
            // Only the parameter names are kept, so a default such as @p int = 0 is lost: Inline
            // gives an omitted argument NULL, unlike SQL Server, which uses the default or,
            // without one, rejects the call.
            var procedure = Regex.Match(batch, @"^\s*CREATE\s+PROCEDURE\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", Options);
            if (procedure.Success)
            {
                routines[procedure.Groups[1].Value] = new Routine
                {
                    Parameters = ParameterNames(procedure.Groups[2].Value),
                    Body = procedure.Groups[3].Value.Trim(),
                    IsProcedure = true
                };
                return true;
            }
            var function = Regex.Match(batch, @"^\s*CREATE\s+FUNCTION\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*\((.*?)\)\s*RETURNS\s+(\w+).*?\bAS\b\s*(.*)$", Options);
            if (function.Success)
            {
                var isTable = function.Groups[3].Value.Equals("TABLE", StringComparison.OrdinalIgnoreCase);
                var body = function.Groups[4].Value.Trim();
                body = isTable
                    ? Regex.Replace(body, @"^RETURN\s*\((.*)\)$", "$1", Options)
                    : Regex.Replace(body, @"^BEGIN\s+RETURN\s+(.*)\s+END$", "$1", Options);
                routines[function.Groups[1].Value] = new Routine
                {
                    Parameters = ParameterNames(function.Groups[2].Value),
                    Body = body
                };
                return true;
            }
            return false;
        }

        public static string Rewrite(string sql)
        {
            var literals = new List<string>();
            var text = Mask(sql, literals);

            // declare @r int; exec @r = proc args; select @r  ->  SELECT <what the procedure returns>
            text = Regex.Replace(text, @"\bdeclare\s+@(\w+)\s+\w+\s*;\s*exec\s+@\1\s*=\s*(\w+)\s*([^;]*?)\s*;\s*select\s+@\1\b", m =>
                "SELECT " + Regex.Replace(Inline(m.Groups[2].Value, m.Groups[3].Value, literals), @"^RETURN\s+", "", Options), Options);
            text = Regex.Replace(text, @"\bEXEC(?:UTE)?\s+(\w+)\s*([^;]*)", m => Inline(m.Groups[1].Value, m.Groups[2].Value, literals), Options);
            text = InlineFunctions(text, literals);

            text = Regex.Replace(text, @"(?:\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
            // IFNULL returns the replacement with its own type, unlike SQL Server's ISNULL, which
            // converts the result to the type of the first argument.
            text = Regex.Replace(text, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // RIGHT is a keyword of SQLite (RIGHT JOIN): the function goes by another name there.
            text = Regex.Replace(text, @"\bRIGHT\s*\(", "RIGHT_TEXT(", RegexOptions.IgnoreCase);
            // The seed and increment are dropped, unlike SQL Server, which starts and steps the
            // identity values by them.
            text = Regex.Replace(text, @"\b(?:big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"(?<![\w\]])N(?=" + Mark + ")", "");
            text = string.Join(";", Split(text, @";").Select(RewriteTop));

            return Regex.Replace(text, Mark + @"(\d+)" + Mark, m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// String literals are set aside so that no rewrite touches their text.
        /// </summary>
        private static string Mask(string sql, List<string> literals)
        {
            return Regex.Replace(sql, @"'(?:[^']|'')*'", m =>
            {
                literals.Add(m.Value);
                return Mark + (literals.Count - 1).ToString() + Mark;
            });
        }

        private static string[] ParameterNames(string declaration)
        {
            return Regex.Matches(declaration, @"@(\w+)").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// The routine's body with its parameters replaced by the call's arguments.
        /// </summary>
        private static string Inline(string name, string arguments, List<string> literals)
        {
            Routine routine;
            if (!routines.TryGetValue(name, out routine))
            {
                throw new InvalidOperationException("Unknown procedure or function: " + name);
            }
            // Arguments bind by position only, unlike SQL Server, which binds a named argument by
            // name. A named argument such as @b = 1 is inserted whole as the value of whichever
            // parameter stands at its place.
            var values = arguments.Trim().Length == 0 ? new List<string>() : Split(arguments, ",");
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < routine.Parameters.Length; i++)
            {
                map[routine.Parameters[i]] = i < values.Count ? values[i].Trim() : "NULL";
            }
            return Regex.Replace(Mask(routine.Body, literals), @"@(\w+)", m => map.ContainsKey(m.Groups[1].Value) ? map[m.Groups[1].Value] : m.Value);
        }

        /// <summary>
        /// A table function becomes a subquery, a scalar function a parenthesized expression;
        /// repeated while bodies call further functions.
        /// </summary>
        private static string InlineFunctions(string text, List<string> literals)
        {
            var names = routines.Where(x => !x.Value.IsProcedure).Select(x => Regex.Escape(x.Key)).ToList();
            if (names.Count == 0)
            {
                return text;
            }
            var call = new Regex(@"(?:\[dbo\]\.|\bdbo\.)?\[?\b(" + string.Join("|", names) + @")\]?\s*\(", RegexOptions.IgnoreCase);
            Match match;
            while ((match = call.Match(text)).Success)
            {
                var open = match.Index + match.Length - 1;
                var close = ClosingParenthesis(text, open);
                var body = Inline(match.Groups[1].Value, text.Substring(open + 1, close - open - 1), literals);
                text = text.Substring(0, match.Index) + "(" + body + ")" + text.Substring(close + 1);
            }
            return text;
        }

        private static int ClosingParenthesis(string text, int open)
        {
            var depth = 0;
            for (var i = open; i < text.Length; i++)
            {
                depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
            throw new InvalidOperationException("Unbalanced parentheses: " + text);
        }

        /// <summary>
        /// Matches of the pattern outside parentheses.
        /// </summary>
        private static List<Match> TopLevel(string text, string pattern)
        {
            var depths = new int[text.Length + 1];
            for (var i = 0; i < text.Length; i++)
            {
                depths[i + 1] = depths[i] + (text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0);
            }
            return Regex.Matches(text, pattern, Options).Cast<Match>().Where(x => depths[x.Index] == 0).ToList();
        }

        private static List<string> Split(string text, string pattern)
        {
            var parts = new List<string>();
            var start = 0;
            foreach (var match in TopLevel(text, pattern))
            {
                parts.Add(text.Substring(start, match.Index - start));
                start = match.Index + match.Length;
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// SELECT TOP n ... becomes SELECT ... LIMIT n. In a UNION each TOP branch becomes a
        /// subquery of its own, and the ORDER BY after the last branch stays for the whole result.
        /// </summary>
        private static string RewriteTop(string statement)
        {
            var top = @"^\s*SELECT\s+TOP\s*\(?\s*(\d+|@\w+)\s*\)?";
            var unions = TopLevel(statement, @"\bUNION(?:\s+ALL)?\b");
            var parts = Split(statement, @"\bUNION(?:\s+ALL)?\b");
            if (!parts.Any(x => Regex.IsMatch(x, top, Options)))
            {
                return statement;
            }
            var last = parts.Count - 1;
            var orderBy = TopLevel(parts[last], @"\bORDER\s+BY\b").LastOrDefault();
            var tail = orderBy == null ? "" : parts[last].Substring(orderBy.Index);
            parts[last] = orderBy == null ? parts[last] : parts[last].Substring(0, orderBy.Index);
            for (var i = 0; i < parts.Count; i++)
            {
                var match = Regex.Match(parts[i], top, Options);
                if (match.Success)
                {
                    var rest = parts[i].Substring(match.Length);
                    var limit = match.Groups[1].Value;
                    if (unions.Count > 0)
                    {
                        parts[i] = " SELECT * FROM (SELECT " + rest + " LIMIT " + limit + ") ";
                    }
                    else
                    {
                        parts[i] = "SELECT " + rest + " " + tail + " LIMIT " + limit;
                        tail = "";
                    }
                }
            }
            var result = parts[0];
            for (var i = 0; i < unions.Count; i++)
            {
                result += unions[i].Value + parts[i + 1];
            }
            return result + tail;
        }
    }
}
