/*
 * Keeps one process-wide TinyIoC container in a static field and resolves services through it.
 * SetContainer must run first; until then ContainerSet returns false and each Get or GetAll throws
 * InvalidOperationException.
 */
using System;

using TinyIoC;
using System.Collections.Generic;

namespace DORVIREN.MINDASuite.Core.Infrastructure
{
    public static class IoC
    {
        #region Methods

        public static bool ContainerSet()
        {
            return _container != null;
        }

        public static void SetContainer(TinyIoCContainer container)
        {
            _container = container;
        }

        public static T Get<T>() where T : class
        {
            if (_container == null)
            {
                throw new InvalidOperationException("Could not resolve the current container.");
            }

            return _container.Resolve<T>();
        }

        public static IEnumerable<T> GetAll<T>() where T : class
        {
            if (_container == null)
            {
                throw new InvalidOperationException("Could not resolve the current container.");
            }

            return _container.ResolveAll<T>();
        }

        /// <summary>
        /// Dictionary entries are named constructor arguments that override what the container
        /// would inject for those parameters.
        /// </summary>
        public static T Get<T>(IDictionary<string, object> constructorParameters) where T : class
        {
            if (_container == null)
            {
                throw new System.InvalidOperationException("Could not resolve the current container.");
            }

            var parameters = new NamedParameterOverloads(constructorParameters);
            return _container.Resolve<T>(parameters);
        }

        /// <summary>
        /// Fills dependencies on an existing object; this option makes an unregistered type or
        /// unknown name fail rather than fall back.
        /// </summary>
        public static void BuildUp(object input)
        {
            _container.BuildUp(input, ResolveOptions.FailUnregisteredAndNameNotFound);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared by every caller; SetContainer replaces it for all later resolutions.
        /// </summary>
        private static TinyIoCContainer _container;

        #endregion
    }
}
