using Beltezo.FrameWork;
using Beltezo.FrameWork.Extension;
using Beltezo.IBLL.Archive.Externs;
using Beltezo.IBLL.TrustHis.Sick.Services;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    internal class ServiceFormCommon
    {
    }
}
