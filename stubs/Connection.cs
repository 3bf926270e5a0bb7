// Stand-in for the maker's database layer: SQL Server is replaced by MariaDB through MySqlConnector.
// The connection string is the environment variable DG_DB_CONNECTION. Only the T-SQL forms that
// the controls produce are rewritten: EXEC name args, SELECT TOP n, CONVERT(VARCHAR, expr).
using System;
using System.Text;
using System.Text.RegularExpressions;
using DG.DB.Utils;
using MySqlConnector;

namespace DG.DB
{
    public static class Connection
    {
        private static MySqlConnection _oConnection;

        public static event EventHandler ConnectionSuspending;
        public static event EventHandler ConnectionRefreshed;

        /// <summary>
        /// Runs the SQL and reads its first result set; true when it has at least one row.
        /// </summary>
        public static bool GetResults(string strSQL, out Results rs)
        {
            using (MySqlCommand oCommand = new MySqlCommand(TranslateSQL(strSQL), Open()))
            using (MySqlDataReader oReader = oCommand.ExecuteReader())
            {
                rs = new Results(oReader);
            }
            return rs.RecordCount() > 0;
        }

        public static bool ExecuteSQLStringWithRs(SQLString sq, out Results rs)
        {
            return GetResults(sq.getSQLString(), out rs);
        }

        /// <summary>
        /// The first column of the first row, or 0 when there is none.
        /// </summary>
        public static int GetSingleDBValueInt(string strSQL)
        {
            Results rs;
            bool bFound = GetResults(strSQL, out rs);
            try
            {
                return bFound && !(rs.FieldValue(0) is DBNull) ? Convert.ToInt32(rs.FieldValue(0)) : 0;
            }
            finally
            {
                CloseResults(rs);
            }
        }

        public static void CloseResults(Results rs)
        {
            rs?.Dispose();
        }

        /// <summary>
        /// Closes the connection, after telling its users.
        /// </summary>
        public static void Suspend()
        {
            ConnectionSuspending?.Invoke(null, EventArgs.Empty);
            _oConnection?.Dispose();
            _oConnection = null;
        }

        /// <summary>
        /// Opens the connection again and tells its users.
        /// </summary>
        public static void Resume()
        {
            Open();
            ConnectionRefreshed?.Invoke(null, EventArgs.Empty);
        }

        private static MySqlConnection Open()
        {
            if (_oConnection == null)
            {
                string strConnection = Environment.GetEnvironmentVariable("DG_DB_CONNECTION");
                if (string.IsNullOrEmpty(strConnection))
                {
                    throw new InvalidOperationException("DG_DB_CONNECTION is not set.");
                }
                MySqlConnection oConnection = new MySqlConnection(strConnection);
                oConnection.Open();
                // String literals read as in T-SQL: a backslash is an ordinary character.
                using (MySqlCommand oCommand = new MySqlCommand("SET SESSION sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES')", oConnection))
                {
                    oCommand.ExecuteNonQuery();
                }
                _oConnection = oConnection;
            }
            return _oConnection;
        }

        /// <summary>
        /// Rewrites the T-SQL forms that the controls send into MariaDB's.
        /// </summary>
        private static string TranslateSQL(string strSQL)
        {
            Match oExec = Regex.Match(strSQL, @"^\s*EXEC\s+([\w.]+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (oExec.Success)
            {
                return "CALL " + oExec.Groups[1].Value + "(" + oExec.Groups[2].Value + ")";
            }

            Match oTop;
            while ((oTop = Regex.Match(strSQL, @"\bSELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase)).Success)
            {
                // LIMIT goes at the end of the query that holds the TOP: before the parenthesis
                // that closes it, or at the end of the text.
                int iEnd = FindClose(strSQL, oTop.Index + oTop.Length);
                strSQL = strSQL.Substring(0, oTop.Index) + "SELECT " + strSQL.Substring(oTop.Index + oTop.Length, iEnd - oTop.Index - oTop.Length)
                    + " LIMIT " + oTop.Groups[1].Value + strSQL.Substring(iEnd);
            }

            Match oConvert;
            while ((oConvert = Regex.Match(strSQL, @"\bCONVERT\s*\(\s*VARCHAR\s*,", RegexOptions.IgnoreCase)).Success)
            {
                int iEnd = FindClose(strSQL, oConvert.Index + oConvert.Length);
                strSQL = strSQL.Substring(0, oConvert.Index) + "CAST(" + strSQL.Substring(oConvert.Index + oConvert.Length, iEnd - oConvert.Index - oConvert.Length)
                    + " AS CHAR" + strSQL.Substring(iEnd);
            }
            return strSQL;
        }

        /// <summary>
        /// The position of the parenthesis that closes the one open at iStart, or the text's end;
        /// parentheses inside string literals do not count.
        /// </summary>
        private static int FindClose(string strSQL, int iStart)
        {
            int iDepth = 0;
            bool bInString = false;
            for (int i = iStart; i < strSQL.Length; i++)
            {
                char c = strSQL[i];
                if (c == '\'')
                {
                    bInString = !bInString;
                }
                else if (!bInString && c == '(')
                {
                    iDepth++;
                }
                else if (!bInString && c == ')' && --iDepth < 0)
                {
                    return i;
                }
            }
            return strSQL.Length;
        }
    }
}
