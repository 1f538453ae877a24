/*
 * Converts a SQL Server command into a DmCommand. GetDmCommand renames @name placeholders in the
 * text to :name, builds matching DmParameter objects through GetDmParameters, and then passes the
 * text to GetCommandText, which rewrites charindex and convert(varchar(30)...,120) calls. The
 * parameter @Disable, in any letter case, becomes :DisableDM in the text and DisableDM as a
 * parameter, so the text and the parameter list still match.
 */
using Dm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace MyHRDAL
{
    public class DmHandle
    {
        public static DmCommand GetDmCommand(SqlCommand sqlCommand)
        {
            DmCommand dmCommand = new DmCommand();
            List<string> parameterList = new List<string>();
            foreach (SqlParameter parameter in sqlCommand.Parameters)
            {
                parameterList.Add(parameter.ParameterName);
            }
            // Longest names are replaced first so a shorter name never rewrites the head of a
            // longer one; with @Disable and @DisableDate, doing @Disable first would leave
            // :DisableDMDate in the text.
            parameterList.Sort((a, b) => b.Length - a.Length);
            string str = sqlCommand.CommandText;
            foreach (string parameter in parameterList)
            {
                if (parameter.Equals("@Disable", StringComparison.OrdinalIgnoreCase))
                {
                    str = str.Replace(parameter, ":" + parameter.Substring(1) + "DM", StringComparison.InvariantCultureIgnoreCase);
                }
                else
                {
                    str = str.Replace(parameter, ":" + parameter.Substring(1), StringComparison.InvariantCultureIgnoreCase);
                }
            }
            dmCommand.CommandText = str;
            // The collection is copied to an object array to fit the params signature of
            // GetDmParameters; each element there must be a DbParameter, or the foreach cast
            // throws InvalidCastException.
            var parameters = sqlCommand.Parameters.Cast<object>().ToArray();
            var dmParameters = GetDmParameters(parameters);
            dmCommand.Parameters.AddRange(dmParameters);
            dmCommand.CommandText = GetCommandText(dmCommand.CommandText);
            dmCommand.CommandType = sqlCommand.CommandType;
            dmCommand.CommandTimeout = sqlCommand.CommandTimeout;
            return dmCommand;
        }
        public static DmParameter[] GetDmParameters(params object[] parameters)
        {
            List<DmParameter> dmParametersList = new List<DmParameter>();
            foreach (DbParameter parameter in parameters)
            {
                // The first character, the @ in @Id, is dropped to give Id; an empty name makes
                // Substring throw. Value, direction and DbType carry over unchanged.
                DmParameter dmParameter = new DmParameter(parameter.ParameterName.Equals("@Disable", StringComparison.OrdinalIgnoreCase) ? parameter.ParameterName.Substring(1) + "DM" : parameter.ParameterName.Substring(1), parameter.Value) { Direction = parameter.Direction,DbType=parameter.DbType };
                dmParametersList.Add(dmParameter);
            }
            return dmParametersList.ToArray();
        }
        public static string GetCommandText(string sqlCommandText)
        {
            string dmCommandText = sqlCommandText;
            string searchText = "charindex(";
            // Each pass searches again from the start of the text; the loop ends because every
            // charindex( found is replaced by instr(.
            int index = dmCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                string endText = ")";
                int index2 = dmCommandText.ToLower().IndexOf(endText, index);
                // The arguments are the text between charindex( and the first ')' after it, split
                // on commas; fewer than two pieces makes subStrings[1] throw.
                var subStrings = dmCommandText.Substring(index + searchText.Length, index2 - index - searchText.Length).Split(",", StringSplitOptions.RemoveEmptyEntries);
                // The closing ")" is kept from the tail, so charindex('a',col) becomes
                // instr(col,'a'); a start position stays the third argument.
                dmCommandText = dmCommandText.Substring(0, index) + "instr(" + subStrings[1] + "," + subStrings[0] + (subStrings.Length > 2 ? "," + subStrings[2] : "") + dmCommandText.Substring(index2);
                index = dmCommandText.ToLower().IndexOf(searchText);
            }

            #region 日期转换相关
            searchText = "convert(varchar(30)";
            index = dmCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                string endText = "120)";
                int index2 = dmCommandText.ToLower().IndexOf(endText, index);
                if (index2 >= 0)
                {
                    // E.g. convert(varchar(30),AddTime,120): the slice before 120) splits into
                    // convert(varchar(30) and AddTime, giving date_format(AddTime,'%Y-%m-%d
                    // %H:%i:%s').
                    var subStrings = dmCommandText.Substring(index, index2 - index).Split(",", StringSplitOptions.RemoveEmptyEntries);
                    dmCommandText = dmCommandText.Substring(0, index) + "date_format(" + subStrings[1] + ",'%Y-%m-%d %H:%i:%s')" + dmCommandText.Substring(index2 + endText.Length);
                    index = dmCommandText.ToLower().IndexOf(searchText);
                }
                else
                {
                    // With no 120) after this match, later matches cannot have one either, so
                    // searching stops and the rest of the text is kept as it is.
                    index = -1;
                }
            }
          
            #endregion

            return dmCommandText;
        }
    }
}
