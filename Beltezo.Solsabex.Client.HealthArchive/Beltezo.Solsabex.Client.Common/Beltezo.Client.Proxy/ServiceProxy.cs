using Beltezo.FrameWork.ContainerFactory;
using Unity;

namespace Beltezo.Client.Proxy
{
    /// <summary>
    /// Calls a service of the module. The services run in process: TService is resolved from the
    /// program's container and the callback's result is returned; a service failure is thrown on.
    /// </summary>
    public static class ServiceProxy<TService, TResult>
    {
        public delegate TResult ProxyCallback(TService proxy);

        public static TResult Create(ProxyCallback callback)
        {
            return callback(ContainerFactory.GetContainer().Resolve<TService>());
        }
    }
}
