/*
 * Returns a resident's registration row from the ISickRegister resolved from the container,
 * wrapped in a new DataSet.
 */
using System.Data;
using Microsoft.Practices.Unity;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.TrustHis.Sick;
using Beltezo.Solsabex.Contract;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     客户端病人服务
    /// </summary>
    public class ServiceSick : ServiceBase, IServiceSick
    {
        /// <summary>
        ///     病人登记信息
        /// </summary>
        public DataSet GetSickInfo(double orgID, double sickID)
        {
            var ds = new DataSet();
            // A copy is added because a DataTable can belong to only one DataSet.
            ds.Tables.Add(ContainerFactory.GetContainer().Resolve<ISickRegister>().GetSickRegisterInfo((long)orgID, (long)sickID).Copy());
            return ds;
        }
    }
}
