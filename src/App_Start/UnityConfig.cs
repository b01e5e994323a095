using Ixvera.Ctlrsvc.FileExchanger.UploadConfig;
using Ixvera.Proglibs.Dus;
using System;
using System.Web;
using Unity;
using Unity.Injection;

namespace Ixvera.Ctlrsvc.FileExchanger.App_Start
{
    /// <summary>
    /// Definition of unity container and DI dependencies.
    /// </summary>
    public class UnityConfig
    {
        /// <summary>
        /// Defines a single container that does not need to be disposed.
        /// </summary>
        private static Lazy<IUnityContainer> container =
            new Lazy<IUnityContainer>(() =>
            {
                // Lazy makes the container get built exactly once, even when first requested from
                // several threads.
                var container = new UnityContainer();
                RegisterTypes(container);
                return container;
            });

        /// <summary>
        /// Allows webapi to retrieve the previously defined container.
        /// </summary>
        public static IUnityContainer GetConfiguredContainer()
        {
            return container.Value;
        }

        /// <summary>
        /// Defines each DI dependency.
        /// </summary>
        /// <param name="unityContainer">Unity container on which to define dependencies.</param>
        public static void RegisterTypes(IUnityContainer unityContainer)
        {
            // Register services and dependencies.  See documentation for syntax and other options.
            unityContainer.RegisterType<IPathProvider, ServerPathProvider>();
            // The factory runs on every resolve, so each controller gets a wrapper over the
            // request that is current at that moment.
            unityContainer.RegisterType<HttpContextBase>(
                new InjectionFactory(c => new HttpContextWrapper(System.Web.HttpContext.Current)));
        }
    }
}
