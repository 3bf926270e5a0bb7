// Stand-in for the maker's SQL text builder: SQL with [@Name] placeholders, each replaced by
// its value as a SQL literal when the text is read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DG.DB.Utils
{
    public class SQLString
    {
        private readonly StringBuilder _sbText = new StringBuilder();
        private readonly Dictionary<string, string> _dctValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Reset()
        {
            _sbText.Clear();
            _dctValues.Clear();
        }

        public void Append(string strText)
        {
            _sbText.Append(strText);
        }

        public void addString(string strName, string strValue)
        {
            _dctValues[strName] = strValue == null ? "NULL" : "'" + strValue.Replace("'", "''") + "'";
        }

        public void addInt(string strName, int iValue)
        {
            _dctValues[strName] = iValue.ToString(CultureInfo.InvariantCulture);
        }

        public void addDouble(string strName, double dValue)
        {
            _dctValues[strName] = dValue.ToString("R", CultureInfo.InvariantCulture);
        }

        public void addBool(string strName, bool bValue)
        {
            _dctValues[strName] = bValue ? "1" : "0";
        }

        public void addDateTime(string strName, DateTime dtValue)
        {
            _dctValues[strName] = "'" + dtValue.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// The text is put in as it is.
        /// </summary>
        public void addPreparedString(string strName, string strValue)
        {
            _dctValues[strName] = strValue;
        }

        public bool ContainsParam(string strName)
        {
            return _sbText.ToString().IndexOf("[" + strName + "]", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The text with each placeholder replaced by its value; one with no value becomes NULL.
        /// </summary>
        public string getSQLString()
        {
            return Regex.Replace(_sbText.ToString(), @"\[(@\w+)\]", m =>
            {
                string strValue;
                return _dctValues.TryGetValue(m.Groups[1].Value, out strValue) ? strValue : "NULL";
            });
        }
    }

    public static class Basic
    {
        /// <summary>
        /// The "no ID" value, which no real ID takes.
        /// </summary>
        public const int IDNull = int.MinValue;
    }
}
