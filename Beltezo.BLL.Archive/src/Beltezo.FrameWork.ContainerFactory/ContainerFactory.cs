/*
 * Builds one Unity container when the class is first used and hands that same container to every
 * caller; its registrations map the form helper, resident registration and the three Solsabex
 * service contracts to their classes.
 */
using Beltezo.BLL.Archive;
using Beltezo.IBLL.Form;
using Unity;

namespace Beltezo.FrameWork.ContainerFactory
{
    /// <summary>The one container of the program, with the registrations the code resolves.</summary>
    public static class ContainerFactory
    {
        /// <summary>
        /// The static initialiser runs Register once, so every registration is in place before
        /// GetContainer first returns.
        /// </summary>
        private static readonly IUnityContainer _container = Register(new UnityContainer());

        private static IUnityContainer Register(IUnityContainer container)
        {
            container.RegisterType<IFormHelper, FormCommon>();
            // The citizen-health method is built from its type and assembly names through
            // ReflectionFactory, with the factory run on each resolve.
            container.RegisterFactory<Beltezo.IBLL.Extern.CitizenHealth.ICitizenHealthMethod>(c => ReflectionFactory.CreateClassByName("Beltezo.BLL.Extern.CitizenHealth.CitizenHealthMethod", "Beltezo.BLL.Extern"));
            container.RegisterType<Beltezo.IBLL.TrustHis.Sick.ISickRegister, Beltezo.BLL.TrustHis.Sick.SickRegister>();
            container.RegisterType<Beltezo.Solsabex.Contract.IServiceSick, Beltezo.BLL.Archive.Services.ServiceSick>();
            container.RegisterType<Beltezo.Solsabex.Contract.IServiceUtility, Beltezo.BLL.Archive.Services.ServiceUtility>();
            container.RegisterType<Beltezo.Solsabex.Contract.IServiceHygiene, Beltezo.BLL.Archive.Services.ServiceHygiene>();
            return container;
        }

        public static IUnityContainer GetContainer()
        {
            return _container;
        }
    }
}
