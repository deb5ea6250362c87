/*
 * Wraps a Unity container behind IPcContainer, passing each registration and resolve straight
 * through to it.
 */
using Microsoft.Practices.Unity;

namespace Valnenix.PowerControls.IocTools.DependencyInjection
{
    /// <summary>An IPcContainer over a Unity container.</summary>
    public class PcContainer : IPcContainer
    {
        /// <summary>
        /// Each PcContainer owns its own UnityContainer, so registrations made on one instance are
        /// not visible through another.
        /// </summary>
        private readonly IUnityContainer container = new UnityContainer();

        public void RegisterType<T>(LifetimeManager lifetimeManager) { container.RegisterType<T>(lifetimeManager); }

        public void RegisterType<TFrom, TTo>() where TTo : TFrom { container.RegisterType<TFrom, TTo>(); }

        public void RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom { container.RegisterType<TFrom, TTo>(lifetimeManager); }

        public void RegisterInstance<T>(T instance) { container.RegisterInstance<T>(instance); }

        /// <summary>
        /// A named instance can only be resolved through Resolve&lt;T&gt;(name) with the same name.
        /// </summary>
        public void RegisterInstance<T>(string name, T instance) { container.RegisterInstance<T>(name, instance); }

        public T Resolve<T>() { return container.Resolve<T>(); }

        /// <summary>
        /// The name must match one given at registration.
        /// </summary>
        public T Resolve<T>(string name) { return container.Resolve<T>(name); }
    }
}
