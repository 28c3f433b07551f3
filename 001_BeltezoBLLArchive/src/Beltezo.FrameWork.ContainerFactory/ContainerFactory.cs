using Beltezo.BLL.Archive;
using Beltezo.IBLL.Form;
using Unity;

namespace Beltezo.FrameWork.ContainerFactory
{
    /// <summary>The one container of the program, with the registrations the code resolves.</summary>
    public static class ContainerFactory
    {
        private static readonly IUnityContainer _container = Register(new UnityContainer());

        private static IUnityContainer Register(IUnityContainer container)
        {
            container.RegisterType<IFormHelper, FormCommon>();
            return container;
        }

        public static IUnityContainer GetContainer()
        {
            return _container;
        }
    }
}
