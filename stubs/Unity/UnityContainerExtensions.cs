// Stand-in for the Microsoft.Practices.Unity namespace of the older Unity releases: the generic
// Resolve<T>() that the project calls, handed on to Unity 5 (namespace Unity).
namespace Microsoft.Practices.Unity
{
    public static class UnityContainerExtensions
    {
        public static T Resolve<T>(this global::Unity.IUnityContainer container)
        {
            return global::Unity.UnityContainerExtensions.Resolve<T>(container);
        }
    }
}
