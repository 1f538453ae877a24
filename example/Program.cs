// The library's example: runs the SQL given on the command line through new THRDAL(), with each
// @name=value argument as a THRCommand parameter, and prints the rows or the error.
using System;
using System.Data;
using MyHRDAL;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Example \"<sql>\" [@name=value ...]");
    return 2;
}

var command = new THRCommand(args[0]);
foreach (var argument in args[1..])
{
    var pair = argument.Split('=', 2);
    command.Parameters.AddWithValue(pair[0], long.TryParse(pair[1], out var number) ? number : pair[1]);
}

var dal = new THRDAL();
var dataSet = dal.ExecuteWithQuery(command);
if (dataSet == null)
{
    Console.Error.WriteLine(dal.LastException.Message);
    return 1;
}

foreach (DataTable table in dataSet.Tables)
{
    var names = new string[table.Columns.Count];
    for (var i = 0; i < names.Length; i++)
    {
        names[i] = table.Columns[i].ColumnName;
    }
    Console.WriteLine(string.Join("\t", names));
    foreach (DataRow row in table.Rows)
    {
        Console.WriteLine(string.Join("\t", row.ItemArray));
    }
}
return 0;
