/*
 * Selects which cached connection string LoadConnectString returns: master or slave.
 */
namespace MyHRDAL
{
    public enum DBFile
    {
        Master,
        Slave
    }
}
