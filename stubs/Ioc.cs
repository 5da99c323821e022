// Stand-in for the host platform (Meldevia365): its IoC container, handed on to Ninject,
// which also builds concrete classes that were never registered.
using System;
using Ninject;

namespace Meldevia365.BLL.IoC
{
    public static class Ioc
    {
        private static readonly IKernel Kernel = new StandardKernel();

        public static void RegisterType<TFrom, TTo>() where TTo : TFrom
        {
            Kernel.Rebind<TFrom>().To<TTo>();
        }

        public static T Resolve<T>()
        {
            return Kernel.Get<T>();
        }

        /// <summary>Returns null when the type cannot be built.</summary>
        public static object Resolve(Type type)
        {
            return Kernel.TryGet(type);
        }
    }
}
