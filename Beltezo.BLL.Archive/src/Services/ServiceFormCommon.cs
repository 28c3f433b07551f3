/*
 * Declares an internal ServiceFormCommon class that has no members.
 */
using Beltezo.FrameWork;
using Beltezo.FrameWork.Extension;

namespace Beltezo.BLL.Archive.Services
{
    internal class ServiceFormCommon
    {
    }
}
