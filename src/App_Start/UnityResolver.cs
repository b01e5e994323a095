using Unity;
using Ixvera.Proglibs.Dus;
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;

namespace Ixvera.Ctlrsvc.FileExchanger.App_Start
{
    /// <summary>
    /// Handler service for the Unity DI package.
    /// </summary>
    public class UnityResolver : IDependencyResolver
    {
        /// <summary>
        /// The Unity container.
        /// </summary>
        protected IUnityContainer container;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">DI container to be used.</param>
        public UnityResolver(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            this.container = container;
        }

        /// <summary>
        /// Obtains the object for the requested type.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Web API asks for many optional services; returning null lets it fall back to its
            // defaults instead of failing.
            try
            {
                return container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Obtains all services for the requested interface/abstract type.
        /// </summary>
        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return new List<object>();
            }
        }

        /// <summary>
        /// Returns a child container.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            // Each request scope gets a child container, and disposing the scope disposes only
            // that child.
            var child = container.CreateChildContainer();
            return new UnityResolver(child);
        }

        /// <summary>
        /// Called when the container is to be disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Called when the container is to be disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            container.Dispose();
        }
    }
}
