using System;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Common.UtilityCommon
{
    public class UtilityDAL : DB
    {
        /// <summary>The next value of the named sequence.</summary>
        public long GetSequenceNO(string seqName)
        {
            return Select<long>("SELECT " + seqName + ".NEXTVAL FROM DUAL");
        }

        /// <summary>The database server's time.</summary>
        public DateTime GetSysTime()
        {
            return Select<DateTime>("SELECT SYSDATE FROM DUAL");
        }
    }
}
