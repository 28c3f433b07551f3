using System;
using System.Reflection;

namespace Beltezo.FrameWork
{
    public static class ReflectionFactory
    {
        /// <summary>Creates the named class, with its parameterless constructor, from the named assembly.</summary>
        public static object CreateClassByName(string typeName, string assemblyName)
        {
            return Activator.CreateInstance(Assembly.Load(new AssemblyName(assemblyName)).GetType(typeName, true));
        }
    }
}
