/*
 * Converts a SQL Server command into a MySqlCommand. GetMySqlCommand renames the placeholders of
 * input parameters from @name to ?name and builds matching MySqlParameter objects with
 * GetMySqlParameters. It then passes the text through GetMySqlCommandText, which rewrites T-SQL
 * one construct at a time: EXEC into call, TOP into LIMIT, removed IDENTITY_INSERT settings,
 * CONVERT and DATEDIFF forms, ISNULL, GETDATE, LEN, CHARINDEX, SCOPE_IDENTITY, OFFSET/FETCH
 * paging, dbo. prefixes, NEWID and DATEADD. Some steps depend on the fixed order, and
 * ConvertDateAdd serves only the DATEADD step.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace MyHRDAL
{
    public class MySqlHandle
    {
        public static MySqlCommand GetMySqlCommand(SqlCommand sqlCommand)
        {
            MySqlCommand mySqlCommand = new MySqlCommand();
            List<string> parameterList = new List<string>();
            foreach (SqlParameter parameter in sqlCommand.Parameters)
            {
                // Only input parameters are renamed in the text, and a name lacking @ gets one so
                // the search matches @name as written in the SQL; placeholders of other directions
                // stay as they are.
                if (parameter.Direction == ParameterDirection.Input)
                {
                    string parameterName = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                    parameterList.Add(parameterName);
                }
            }
            // Longest names first, so @Id is never matched inside @IdNo ahead of it.
            parameterList.Sort((a, b) => b.Length - a.Length);            
            string commandText = sqlCommand.CommandText;
            foreach (string parameter in parameterList)
            {
                // The match ignores case: for a parameter named @Id, where Id=@ID becomes where
                // Id=?Id.
                commandText = commandText.Replace(parameter, "?" + parameter.Substring(1), StringComparison.InvariantCultureIgnoreCase);
            }
            mySqlCommand.CommandText = commandText;
            var parameters = sqlCommand.Parameters.Cast<object>().ToArray();
            var myParameters = GetMySqlParameters(parameters);
            mySqlCommand.Parameters.AddRange(myParameters);           
 
            // Function rewriting runs on text whose placeholders are already ?name, so converted
            // EXEC arguments appear as ?a.
            mySqlCommand.CommandText = GetMySqlCommandText(mySqlCommand.CommandText);
            mySqlCommand.CommandType = sqlCommand.CommandType;
            mySqlCommand.CommandTimeout = sqlCommand.CommandTimeout;
            return mySqlCommand;
        }
        public static MySqlParameter[] GetMySqlParameters(params object[] parameters)
        {
            List<MySqlParameter> mySqlParametersList = new List<MySqlParameter>();            
            foreach (DbParameter parameter in parameters)
            {
                // Input parameters are named ?name with any leading @ removed, matching the text
                // rewrite above, so @Id and Id both become ?Id.
                if (parameter.Direction == ParameterDirection.Input)
                {
                    string parameterName = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName.Substring(1) : parameter.ParameterName;
                    MySqlParameter mySqlParameter = new MySqlParameter("?" + parameterName, parameter.Value);
                    mySqlParameter.Direction = parameter.Direction;
                    mySqlParameter.DbType = parameter.DbType;
                    mySqlParametersList.Add(mySqlParameter);
                }
                else
                {
                    // Non-input parameters keep the SqlParameter name, @ included, matching the
                    // text that was left untouched.
                    MySqlParameter mySqlParameter = new MySqlParameter(parameter.ParameterName, parameter.Value);
                    mySqlParameter.Direction = parameter.Direction;
                    mySqlParameter.DbType = parameter.DbType;
                    mySqlParametersList.Add(mySqlParameter);
                }
            }           

            return mySqlParametersList.ToArray();
        }

        public static string GetMySqlCommandText(string sqlCommandText)
        {
            string mySqlCommandText = sqlCommandText;
            string searchText = "exec "; //处理存储过程
            int index = -1;
            if (mySqlCommandText.ToLower().StartsWith(searchText))
            {
                // EXEC statements that T-SQL separates by line breaks alone get a ";" between them.
                mySqlCommandText = Regex.Replace(mySqlCommandText, @"(?<![;\s])\s*\n\s*(?=exec )", ";", RegexOptions.IgnoreCase);
                MatchCollection matches0 = Regex.Matches(mySqlCommandText.Trim().ToLower(), @"exec ");
                MatchCollection matches = Regex.Matches(mySqlCommandText, @";");
                // A trailing ';' is added when the text has some but does not end with one, so the
                // loop below closes the last statement too.
                if (!mySqlCommandText.Trim().EndsWith(";") && matches.Count > 0)
                {
                    mySqlCommandText = mySqlCommandText + ";";
                }
                MatchCollection matches2 = Regex.Matches(mySqlCommandText, @";");
                if (matches0.Count > 1 || matches2.Count > 0)
                {
                    int i = 0;
                    string mySqlCommandText2 = "";
                    foreach (Match match in matches2)
                    {
                        string subStr = mySqlCommandText.Substring(i, match.Index - i).Trim();
                        i = match.Index + 1;
                        if (subStr.ToLower().StartsWith(searchText))
                        {
                            subStr = subStr.Substring(searchText.Length).Trim();
                            index = subStr.IndexOf(" ");
                            // E.g. exec p ?a,?b becomes call p( ?a,?b); an EXEC with no space
                            // after the name becomes call name.
                            mySqlCommandText2 = mySqlCommandText2 + "call " + (index > 0 ? subStr.Insert(index, "(") + ")" : subStr) + ";";
                        }
                        else
                        {
                            mySqlCommandText2 = mySqlCommandText2 + subStr + ";";
                        }
                    }
                    mySqlCommandText = mySqlCommandText2;
                }
                else
                {
                    mySqlCommandText = mySqlCommandText.Substring(searchText.Length).Trim();
                    index = mySqlCommandText.IndexOf(" ");
                    if (index > 0)
                    {
                        mySqlCommandText = "call " + mySqlCommandText.Insert(index, "(") + ")";
                    }
                    else
                    {
                        mySqlCommandText = "call " + mySqlCommandText;
                    }
                }
            }


            //======================处理取前按条记录
            searchText = " top ";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            // Only the first ' top ' is handled, and it needs a space on both sides, so a top at
            // the very start of the text is not found. E.g. select top 10 * from T order by Id
            // becomes select * from T order by Id limit 10.
            if (index >= 0)
            {
                var afterTop = mySqlCommandText.Substring(index + searchText.Length).Trim();
                int index2 = afterTop.IndexOf(" ");
                // The count must be followed by a space; otherwise IndexOf returns -1 and
                // Substring throws.
                var rowCount = afterTop.Substring(0, index2);
                // The limit ends the statement that holds the top, after any ORDER BY and before
                // the first ";" outside quotes.
                var afterCount = afterTop.Substring(index2);
                // The pattern consumes quoted strings whole and any other character except ';', so
                // its length is where the current statement ends.
                int statementEnd = Regex.Match(afterCount, "^(?:'[^']*'|[^';])*").Length;
                mySqlCommandText = mySqlCommandText.Substring(0, index) + afterCount.Insert(statementEnd, " limit " + rowCount);
            }
            //id 主键自增字段处理
            searchText = "set identity_insert";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            // E.g. set identity_insert Emp on;insert ... loses set identity_insert Emp on and
            // keeps the ';'. If no on or off follows, the match length is 0 and only the words set
            // identity_insert are removed.
            while (index >= 0)
            {
                // The statement ends at the word on or off after the table name.
                int index2 = index + searchText.Length + Regex.Match(mySqlCommandText.Substring(index + searchText.Length), @"^\s*\S+\s+(on|off)\b", RegexOptions.IgnoreCase).Length;
                mySqlCommandText = mySqlCommandText.Substring(0, index) +mySqlCommandText.Substring(index2);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }

            //=============
            searchText = "convert(varchar(10),getdate(),120)";
            // This has to run before getdate() becomes now(), or the whole pattern could no longer
            // be found; the match is exact, spaces included.
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index)+"CURDATE()"  + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //================
            searchText = "convert(char(6)";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                string endText = "112)";
                // E.g. convert(char(6),PayDate,112): the slice before 112) splits into
                // convert(char(6) and PayDate, giving date_format(PayDate,'%Y%m'). If no 112)
                // follows, index2 is -1 and Substring throws.
                int index2 = mySqlCommandText.ToLower().IndexOf(endText, index);
                var subStrings = mySqlCommandText.Substring(index, index2 - index).Split(",", StringSplitOptions.RemoveEmptyEntries);
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "date_format(" + subStrings[1] + ",'%Y%m')" + mySqlCommandText.Substring(index2 + endText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //==========
            searchText = "convert(varchar(30)";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                string endText = "120)";
                int index2 = mySqlCommandText.ToLower().IndexOf(endText, index);
                // As in the char(6) case, subStrings[1] is the column, here formatted down to
                // seconds.
                var subStrings = mySqlCommandText.Substring(index, index2 - index).Split(",", StringSplitOptions.RemoveEmptyEntries);
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "date_format(" + subStrings[1] + ",'%Y-%m-%d %H:%i:%s')" + mySqlCommandText.Substring(index2 + endText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //==========
            searchText = "isnull(";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // ifnull takes the same two arguments as isnull, so only the name changes.
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "ifnull(" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //===========
            searchText = "datediff(day";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // DATEDIFF and TIMESTAMPDIFF take unit, start and end in the same order, so only
                // the function name changes; only day, minute, month and year, written with no
                // space after the parenthesis, are handled.
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "timestampdiff(day" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //=== == =
            searchText = "datediff(minute";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "timestampdiff(minute" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //====
            searchText = "datediff(month";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "timestampdiff(month" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //====
            searchText = "datediff(year";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "timestampdiff(year" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //==
            searchText = "getdate()";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "now()" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //===
            searchText = "len(";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "CHAR_LENGTH(" +mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            searchText = "charindex(";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                string endText = ")";
                // The argument list runs to the first ')' after charindex(, and its two pieces
                // swap: charindex('-',Code) becomes instr(Code,'-'), with the ')' kept from the
                // tail.
                int index2 = mySqlCommandText.ToLower().IndexOf(endText, index);
                var subStrings = mySqlCommandText.Substring(index + searchText.Length, index2 - index - searchText.Length).Split(",", StringSplitOptions.RemoveEmptyEntries);
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "instr(" + subStrings[1] + "," + subStrings[0]+ mySqlCommandText.Substring(index2);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //==
            searchText = "scope_identity(";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // Only the function name changes; the parentheses and anything between them stay.
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "last_insert_id(" + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //=== =
            searchText = " offset ";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // E.g. offset 10 rows fetch next 20 rows only splits on spaces into offset, 10,
                // rows, fetch, next, 20, and so on, so tokens 1 and 5 give limit 10,20; the tokens
                // must be separated by spaces, not line breaks.
                var subStrings = mySqlCommandText.Substring(index).Split(" ", StringSplitOptions.RemoveEmptyEntries).ToList();
                // The text after "rows only" is kept.
                string endText = "only";
                int index2 = mySqlCommandText.ToLower().IndexOf(endText, index);
                mySqlCommandText = mySqlCommandText.Substring(0, index) + " limit " + subStrings[1] + "," + subStrings[5] + mySqlCommandText.Substring(index2 + endText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            searchText = "dbo.";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // dbo. is removed everywhere in the text, quoted or not.
                mySqlCommandText = mySqlCommandText.Substring(0, index) + mySqlCommandText.Substring(index + searchText.Length);
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //============
            searchText = "newid()";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = mySqlCommandText.Substring(0, index) + "uuid()" + mySqlCommandText.Substring(index + searchText.Length);

                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }

            searchText = "dateadd(dd,";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                // Only dateadd(dd,, dateadd(mm, and dateadd(yy, with no space before the comma are
                // handled, and each call rewrites the first one still left.
                mySqlCommandText = ConvertDateAdd(mySqlCommandText, index, "DD");
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //== =
            searchText = "dateadd(mm,";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = ConvertDateAdd(mySqlCommandText, index, "MM");
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            //====
            searchText = "dateadd(yy,";
            index = mySqlCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                mySqlCommandText = ConvertDateAdd(mySqlCommandText, index, "YY");
                index = mySqlCommandText.ToLower().IndexOf(searchText);
            }
            return mySqlCommandText;
        }
        /// <summary>
        /// Rewrites the dateadd call at index as DATE_ADD(date,INTERVAL n UNIT), taking the unit
        /// from datepart rather than from the text. E.g. dateadd(dd,1,AddTime) gives
        /// DATE_ADD(AddTime,INTERVAL 1 DAY).
        /// </summary>
        private static string ConvertDateAdd(string mySqlCommandText, int index, string datepart)
        {
            var pattern = @"\((?>\((?<DEPTH>)|\)(?<-DEPTH>)|.?)*(?(DEPTH)(?!))\)";
            // The argument text is the first match of a balancing-group pattern starting at the
            // '(' after dateadd; its length, plus the seven letters of dateadd, sets where the
            // kept tail begins.
            MatchCollection matchCollection = Regex.Matches(mySqlCommandText.Substring(index), pattern);
            int len = matchCollection[0].Value.Length;
            var arguments = matchCollection[0].Value.Substring(1, len - 2).Split(",", StringSplitOptions.RemoveEmptyEntries);
            string dateArgument = "";
            // More than three comma pieces means the date expression held commas itself, so the
            // pieces from index 2 on are joined back: with mm,1,convert(date,X) the date is
            // convert(date,X).
            if (arguments.Length > 3)
            {
                for (int i = 2; i < arguments.Length; i++)
                {
                    dateArgument += arguments[i] + ",";
                }
                dateArgument = dateArgument.TrimEnd(',');
            }
            else
            {
                dateArgument = arguments[2];
            }
            switch (datepart)
            {
                case "DD":
                    datepart = "DAY";
                    break;
                case "MM":
                    datepart = "MONTH";
                    break;
                case "YY":
                    datepart = "YEAR";
                    break;
            }
            // arguments[1] is the number, copied as written, spaces included.
            return mySqlCommandText.Substring(0, index) + "DATE_ADD(" + dateArgument + ",INTERVAL " + arguments[1] + " " + datepart + ")" + mySqlCommandText.Substring(index + "dateadd".Length + len);
        }      
    }
}
