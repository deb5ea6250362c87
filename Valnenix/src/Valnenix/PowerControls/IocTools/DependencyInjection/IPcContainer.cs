using Microsoft.Practices.Unity;

namespace Valnenix.PowerControls.IocTools.DependencyInjection
{
    /// <summary>The service container of one connection (or of the program, holding the connections' containers by key).</summary>
    public interface IPcContainer
    {
        void RegisterType<T>(LifetimeManager lifetimeManager);
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
        void RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom;
        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>(string name, T instance);
        T Resolve<T>();
        T Resolve<T>(string name);
    }
}
