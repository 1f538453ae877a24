/*
 * Database kinds for THRDAL.DBType; only MySQL, Dm and Kingbase change drivers.
 */
namespace MyHRDAL
{
    public enum DBType
    {
        MSSQL,
        Oracle,
        Access,
        Sybase,
        DB2,
        MySQL,
        Informix,
        Dm,
        Kingbase

    }
}
