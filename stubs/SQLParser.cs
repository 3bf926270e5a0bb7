// Stand-in for the maker's SQL parser: it reads the parts of a SELECT that the lists use, its
// select fields, the words before them (such as DISTINCT) and the range of its FROM clause.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DG.DB.Parsing
{
    public class SQLParser
    {
        public QueryPart oQuery = new QueryPart();

        public void Parse(string strSQL)
        {
            oQuery = new QueryPart();
            List<int> lstTopLevel = TopLevelPositions(strSQL);
            int iFrom = FindKeyword(strSQL, lstTopLevel, "FROM", 0);
            Match oSelect = Regex.Match(strSQL, @"^\s*SELECT\s+((?:DISTINCT\s+|ALL\s+|TOP\s+\d+\s+)*)", RegexOptions.IgnoreCase);
            if (!oSelect.Success)
            {
                return;
            }
            oQuery.selectPart.selectCriteria = oSelect.Groups[1].Value.Trim();

            int iListEnd = iFrom < 0 ? strSQL.Length : iFrom;
            int iFieldStart = oSelect.Length;
            foreach (int i in lstTopLevel)
            {
                if (i >= iFieldStart && i < iListEnd && strSQL[i] == ',')
                {
                    oQuery.selectPart.selectFields.Add(new SelectField(strSQL.Substring(iFieldStart, i - iFieldStart)));
                    iFieldStart = i + 1;
                }
            }
            oQuery.selectPart.selectFields.Add(new SelectField(strSQL.Substring(iFieldStart, iListEnd - iFieldStart)));

            if (iFrom >= 0)
            {
                oQuery.fromPart.StartIndex = iFrom;
                oQuery.fromPart.EndIndex = strSQL.Length;
                foreach (string strKeyword in new[] { "WHERE", "GROUP BY", "HAVING", "ORDER BY" })
                {
                    int iEnd = FindKeyword(strSQL, lstTopLevel, strKeyword, iFrom);
                    if (iEnd >= 0 && iEnd < oQuery.fromPart.EndIndex)
                    {
                        oQuery.fromPart.EndIndex = iEnd;
                    }
                }
            }
        }

        /// <summary>
        /// The positions of the characters outside parentheses and string literals.
        /// </summary>
        internal static List<int> TopLevelPositions(string strSQL)
        {
            List<int> lstPositions = new List<int>();
            int iDepth = 0;
            bool bInString = false;
            for (int i = 0; i < strSQL.Length; i++)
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
                else if (!bInString && c == ')')
                {
                    iDepth--;
                }
                else if (!bInString && iDepth == 0)
                {
                    lstPositions.Add(i);
                }
            }
            return lstPositions;
        }

        internal static int FindKeyword(string strSQL, List<int> lstTopLevel, string strKeyword, int iFrom)
        {
            Regex oKeyword = new Regex(@"\G" + strKeyword.Replace(" ", @"\s+") + @"\b", RegexOptions.IgnoreCase);
            foreach (int i in lstTopLevel)
            {
                if (i >= iFrom && (i == 0 || !char.IsLetterOrDigit(strSQL[i - 1]) && strSQL[i - 1] != '_') && oKeyword.IsMatch(strSQL, i))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class QueryPart
    {
        public SelectPart selectPart = new SelectPart();
        public FromPart fromPart = new FromPart();
    }

    public class SelectPart
    {
        /// <summary>
        /// One per top-level comma of the SELECT list, the ID column first.
        /// </summary>
        public List<SelectField> selectFields = new List<SelectField>();

        /// <summary>
        /// The words between SELECT and the first field, such as DISTINCT.
        /// </summary>
        public string selectCriteria = "";
    }

    public class FromPart
    {
        public int StartIndex;
        public int EndIndex;
    }

    public class SelectField
    {
        public string value;
        public string name = "";
        public string TokenType;

        /// <summary>
        /// Splits "expression AS alias"; a literal gets its literal token type.
        /// </summary>
        internal SelectField(string strField)
        {
            value = strField.Trim();
            int iAs = SQLParser.FindKeyword(value, SQLParser.TopLevelPositions(value), "AS", 1);
            if (iAs > 0)
            {
                name = value.Substring(iAs + 2).Trim();
                value = value.Substring(0, iAs).Trim();
            }
            if (Regex.IsMatch(value, @"^[-+]?\d+(\.\d+)?$"))
            {
                TokenType = "NumericLiteral";
            }
            else if (Regex.IsMatch(value, @"^N?'.*'$", RegexOptions.Singleline))
            {
                TokenType = "StringLiteral";
            }
            else if (Regex.IsMatch(value, @"^(TRUE|FALSE)$", RegexOptions.IgnoreCase))
            {
                TokenType = "BooleanLiteral";
            }
            else
            {
                TokenType = "Expression";
            }
        }
    }
}
