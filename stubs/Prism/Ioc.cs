// Stand-in for Prism's Prism.Ioc and Prism.Unity.PrismApplication over a Unity container: called members only.
using System;
using System.Windows;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterInstance<T>(T instance);
        IContainerRegistry RegisterForNavigation<TView>(string name);
    }

    internal class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public IUnityContainer Instance { get; } = new UnityContainer();

        public T Resolve<T>() => Instance.Resolve<T>();
        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom { Instance.RegisterSingleton<TFrom, TTo>(); return this; }
        public IContainerRegistry RegisterInstance<T>(T instance) { Instance.RegisterInstance(instance); return this; }
        public IContainerRegistry RegisterForNavigation<TView>(string name) { Instance.RegisterType(typeof(object), typeof(TView), name); return this; }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// At start: registers the region manager and the logger, then RegisterTypes,
    /// CreateShell and OnInitialized, which shows the shell.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public IContainerProvider Container => _container;

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void OnInitialized() => MainWindow.Show();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var unity = _container.Instance;
            ViewModelLocator.Factory = type => unity.Resolve(type);
            // Only the region manager and the logger are registered before RegisterTypes; Prism's
            // PrismApplication also registers its other services, such as IEventAggregator, which
            // this stub leaves out.
            _container.RegisterInstance<IRegionManager>(new RegionManager(name => unity.Resolve<object>(name)));
            _container.RegisterSingleton<ILoggerFacade, DebugLogger>();
            RegisterTypes(_container);
            MainWindow = CreateShell();
            OnInitialized();
        }
    }
}
