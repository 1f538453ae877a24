/*
 * Converts a SQL Server command into a Kdbndp command. @name placeholders become :name, each
 * SqlParameter is copied as a KdbndpParameter named without its first character, and
 * GetCommandText rewrites T-SQL idioms. It first turns EXEC statements into call statements, then
 * swaps isnull( for coalesce(, getdate() for now(), len( for CHAR_LENGTH(, removes dbo. and swaps
 * newid() for uuid_generate_v4(). Every search runs on lowercased text, so matches ignore case,
 * while the text outside each match is kept as written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace MyHRDAL
{
    public class KingbaseHandle
    {
        public static Kdbndp.KdbndpCommand GetKdbndpCommand(SqlCommand sqlCommand)
        {
            Kdbndp.KdbndpCommand kbCommand = new Kdbndp.KdbndpCommand();
            List<string> parameterList = new List<string>();
            foreach (SqlParameter parameter in sqlCommand.Parameters)
            {
                parameterList.Add(parameter.ParameterName);
            }
            // Longest names are replaced first, so a name that prefixes another, like @Id in
            // @IdNo, only gets matched after the longer one is done.
            parameterList.Sort((a, b) => b.Length - a.Length);
            string commandText = sqlCommand.CommandText;
            foreach (string parameter in parameterList)
            {
                // This Replace overload is ordinal and case-sensitive, so @ID in the text is left
                // alone when the parameter is named @Id.
                commandText = commandText.Replace(parameter, ":" + parameter.Substring(1));
            }
            
            kbCommand.CommandText = commandText;
            var parameters = sqlCommand.Parameters.Cast<object>().ToArray();
            var kbParameters = GetKingbaseParameters(parameters);
            kbCommand.Parameters.AddRange(kbParameters);

            kbCommand.CommandText = GetCommandText(kbCommand.CommandText);

            kbCommand.CommandType = sqlCommand.CommandType;
            kbCommand.CommandTimeout = sqlCommand.CommandTimeout;

            

            return kbCommand;
        }
        public static Kdbndp.KdbndpParameter[] GetKingbaseParameters(params object[] parameters)
        {            
            List<Kdbndp.KdbndpParameter> kbParametersList = new List<Kdbndp.KdbndpParameter>();
            foreach (DbParameter parameter in parameters)
            {
                // The name loses its first character, so @Id becomes Id to match :Id in the text;
                // an empty name makes Substring throw.
                Kdbndp.KdbndpParameter kbParameter = new Kdbndp.KdbndpParameter(parameter.ParameterName.Substring(1),parameter.Value);
                kbParameter.Direction= parameter.Direction;
                kbParameter.DbType = parameter.DbType;
                kbParametersList.Add(kbParameter);
            }
            return kbParametersList.ToArray();
        }

        public static string GetCommandText(string sqlCommandText)
        {
            string kbCommandText = sqlCommandText;
            string searchText = "exec "; //处理存储过程
            int index = -1;
            // Only text that starts with exec and a space, with no leading whitespace, is treated
            // as a procedure call.
            if (kbCommandText.ToLower().StartsWith(searchText))
            {
                // EXEC statements that T-SQL separates by line breaks alone get a ";" between them.
                kbCommandText = Regex.Replace(kbCommandText, @"(?<![;\s])\s*\n\s*(?=exec )", ";", RegexOptions.IgnoreCase);
                MatchCollection matches0 = Regex.Matches(kbCommandText.Trim().ToLower(), @"exec ");
                MatchCollection matches = Regex.Matches(kbCommandText, @";");
                // If the text holds any ';' but does not end with one, a final ';' is added so the
                // split loop below also emits the last statement.
                if (!kbCommandText.Trim().EndsWith(";") && matches.Count > 0)
                {
                    kbCommandText = kbCommandText + ";";
                }
                MatchCollection matches2 = Regex.Matches(kbCommandText, @";");
                // Text holding a ";" is split on it and each EXEC is converted on its own; e.g.
                // "exec p @a;exec q" becomes "call p(@a);call q;".
                if (matches0.Count > 1 || matches2.Count > 0)
                { 
                    int i = 0;
                    string kbCommandText2 = "";
                    foreach (Match match in matches2)
                    {
                        // i marks where the current statement starts; text after the last ';' is
                        // not copied.
                        string subStr = kbCommandText.Substring(i, match.Index - i).Trim();
                        i = match.Index + 1;
                        if (subStr.ToLower().StartsWith(searchText))
                        {
                            subStr = subStr.Substring(searchText.Length).Trim();
                            index = subStr.IndexOf(" ");
                            // The first space separates the procedure name from its arguments,
                            // which get wrapped in parentheses; with no space the name is called
                            // bare.
                            kbCommandText2 = kbCommandText2 + "call " + (index > 0 ? subStr.Insert(index, "(") + ")" : subStr) + ";";
                        }
                        else
                        {
                            kbCommandText2 = kbCommandText2 + subStr + ";";
                        }
                    }
                    kbCommandText= kbCommandText2;
                }
                else
                {
                    // A single EXEC with no ';': exec p :a, :b (placeholders are already renamed)
                    // becomes call p( :a, :b), and exec p becomes call p.
                    kbCommandText = kbCommandText.Substring(searchText.Length).Trim();
                    index = kbCommandText.IndexOf(" ");
                    if (index > 0)
                    {
                        kbCommandText = "call " + kbCommandText.Insert(index, "(") + ")";
                    }
                    else
                    {
                        kbCommandText = "call " + kbCommandText;
                    }
                }
            } 
			//=================
            searchText = "isnull(";
            // After every replacement the search restarts at the beginning of the text; the loop
            // ends because the replacement never contains the search text.
            index = kbCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                kbCommandText = kbCommandText.Substring(0, index) + "coalesce(" + kbCommandText.Substring(index + searchText.Length);
                index = kbCommandText.ToLower().IndexOf(searchText);
            }
            //===========================
            searchText = "getdate()";
            index = kbCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {             
                kbCommandText = kbCommandText.Substring(0, index) + "now()" + kbCommandText.Substring(index + searchText.Length);
                index = kbCommandText.ToLower().IndexOf(searchText);
            }

            //===========================
            searchText = "len(";
            index = kbCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                kbCommandText = kbCommandText.Substring(0, index) + "CHAR_LENGTH(" + kbCommandText.Substring(index + searchText.Length);
                index = kbCommandText.ToLower().IndexOf(searchText);
            }

            //===========================
            searchText = "dbo.";
            // dbo. prefixes are removed wherever they occur in the text, quoted or not.
            index = kbCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                kbCommandText = kbCommandText.Substring(0, index) + kbCommandText.Substring(index + searchText.Length);
                index = kbCommandText.ToLower().IndexOf(searchText);
            }
            //============
            searchText = "newid()";
            index = kbCommandText.ToLower().IndexOf(searchText);
            while (index >= 0)
            {
                kbCommandText = kbCommandText.Substring(0, index) + "uuid_generate_v4()" + kbCommandText.Substring(index + searchText.Length);

                index = kbCommandText.ToLower().IndexOf(searchText);
            }

            return kbCommandText;
        }
    }
}
