using System.Data.OracleClient;

namespace Beltezo.FrameWork.Database
{
    public class ServiceBase
    {
        /// <summary>
        /// Makes the connection and transaction current for this thread: every DAL call made on the
        /// thread afterwards runs inside them, whenever the DAL object was created.
        /// </summary>
        protected void CreateDBTransaction(OracleConnection conn, OracleTransaction trans)
        {
            DB.SetCurrent(conn, trans);
        }
    }
}
