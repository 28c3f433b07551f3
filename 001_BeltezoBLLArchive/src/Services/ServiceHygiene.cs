using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Archive.Services
{
    public partial class ServiceHygiene : ServiceBase
    {
    }
}
