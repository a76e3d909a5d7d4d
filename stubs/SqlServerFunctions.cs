// STAND-IN, part of "SQL Server on SQLite": the SQL Server functions that the schema and the DAOs
// call and SQLite lacks (or, for UPPER, folds only for Latin letters).
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace SqlServerOnSqlite
{
    internal static class SqlServerFunctions
    {
        public static void Register()
        {
            SQLiteFunction.RegisterFunction(typeof(Upper));
            SQLiteFunction.RegisterFunction(typeof(Concat));
            SQLiteFunction.RegisterFunction(typeof(Right));
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>UPPER(s) for every alphabet, Cyrillic included.</summary>
        [SQLiteFunction(Name = "UPPER", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Upper : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var text = Text(args[0]);
                return text == null ? (object)DBNull.Value : text.ToUpperInvariant();
            }
        }

        /// <summary>CONCAT(a, b, ...): NULL arguments count as empty strings.</summary>
        [SQLiteFunction(Name = "CONCAT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class Concat : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return string.Concat(args.Select(Text));
            }
        }

        /// <summary>RIGHT(s, n): the last n characters (TSqlRewriter renames the call).</summary>
        [SQLiteFunction(Name = "RIGHT_TEXT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class Right : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var text = Text(args[0]);
                if (text == null)
                {
                    return DBNull.Value;
                }
                var length = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                return length >= text.Length ? text : text.Substring(text.Length - length);
            }
        }
    }
}
