// Stand-in for TinyIoC, a single-file IoC container that the original app compiled in as source
// and that no package registry serves. Written from this app's callers: registration (type, type
// to implementation, instance, factory, several implementations), singletons, constructor
// injection, resolution with named constructor arguments, and property injection (BuildUp).
// The app's own TinyIoC.cs (003) holds the enums it shares with the real library.
using System.Reflection;

namespace TinyIoC
{
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
        public static readonly NamedParameterOverloads Default = new NamedParameterOverloads();

        public NamedParameterOverloads()
        {
        }

        public NamedParameterOverloads(IDictionary<string, object> data) : base(data)
        {
        }
    }

    public sealed class ResolveOptions
    {
        public UnregisteredResolutionActions UnregisteredResolutionAction { get; set; } = UnregisteredResolutionActions.AttemptResolve;

        public NamedResolutionFailureActions NamedResolutionFailureAction { get; set; } = NamedResolutionFailureActions.Fail;

        public static ResolveOptions Default { get; } = new ResolveOptions();

        public static ResolveOptions FailUnregisteredAndNameNotFound { get; } = new ResolveOptions { UnregisteredResolutionAction = UnregisteredResolutionActions.Fail };
    }

    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception innerException = null)
            : base("Unable to resolve type: " + type.FullName, innerException)
        {
        }
    }

    public sealed class TinyIoCContainer
    {
        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration)
            {
                _registration = registration;
            }

            public RegisterOptions AsSingleton()
            {
                _registration.Singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                _registration.Singleton = false;
                _registration.Instance = null;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Type ImplementationType;
            public object Instance;
            public bool Singleton;
            public Func<TinyIoCContainer, NamedParameterOverloads, object> Factory;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Registration>> _registrations = new Dictionary<Type, List<Registration>>();
        private Action<Exception, Type, PropertyInfo> _resolutionFailureCallback;

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public Func<PropertyInfo, bool> PropertyPredicate { get; set; }

        public void SetResolutionFailureCallback(Action<Exception, Type, PropertyInfo> callback)
        {
            _resolutionFailureCallback = callback;
        }

        public RegisterOptions Register<TRegister>() where TRegister : class
        {
            return Add(typeof(TRegister), new Registration { ImplementationType = typeof(TRegister) });
        }

        /// <summary>
        /// Unless AsSingleton is called, this registration creates a new instance on every resolve,
        /// whereas TinyIoC makes it a singleton by default when TRegister is an interface or an
        /// abstract class.
        /// </summary>
        public RegisterOptions Register<TRegister, TImplementation>() where TRegister : class where TImplementation : class, TRegister
        {
            return Add(typeof(TRegister), new Registration { ImplementationType = typeof(TImplementation) });
        }

        public RegisterOptions Register<TRegister>(TRegister instance) where TRegister : class
        {
            return Add(typeof(TRegister), new Registration { Instance = instance, Singleton = true });
        }

        public RegisterOptions Register<TRegister>(Func<TinyIoCContainer, NamedParameterOverloads, TRegister> factory) where TRegister : class
        {
            return Add(typeof(TRegister), new Registration { Factory = factory });
        }

        public void RegisterMultiple<TRegister>(IEnumerable<Type> implementationTypes)
        {
            lock (_lock)
            {
                _registrations[typeof(TRegister)] = implementationTypes.Select(t => new Registration { ImplementationType = t, Singleton = true }).ToList();
            }
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T), NamedParameterOverloads.Default, ResolveOptions.Default);
        }

        public T Resolve<T>(NamedParameterOverloads parameters) where T : class
        {
            return (T)Resolve(typeof(T), parameters, ResolveOptions.Default);
        }

        public IEnumerable<T> ResolveAll<T>() where T : class
        {
            return ResolveAllOf(typeof(T)).Cast<T>().ToList();
        }

        public bool CanResolve(Type type, ResolveOptions options)
        {
            lock (_lock)
            {
                if (_registrations.ContainsKey(type) || IsEnumerable(type))
                {
                    return true;
                }
            }

            return options.UnregisteredResolutionAction != UnregisteredResolutionActions.Fail && IsConstructable(type);
        }

        public void BuildUp(object input, ResolveOptions options)
        {
            var properties = input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && !p.PropertyType.IsValueType && p.PropertyType != typeof(string))
                .Where(p => PropertyPredicate == null || PropertyPredicate(p));

            foreach (var property in properties)
            {
                if (property.GetValue(input, null) != null || !CanResolve(property.PropertyType, options))
                {
                    continue;
                }

                try
                {
                    property.SetValue(input, Resolve(property.PropertyType, NamedParameterOverloads.Default, options), null);
                }
                catch (Exception ex)
                {
                    _resolutionFailureCallback?.Invoke(ex, property.PropertyType, property);
                }
            }
        }

        private RegisterOptions Add(Type type, Registration registration)
        {
            lock (_lock)
            {
                // Registrations are keyed by type alone, and a new one replaces the whole list for
                // that type, including a list set by RegisterMultiple, whereas TinyIoC also keys
                // registrations by a name.
                _registrations[type] = new List<Registration> { registration };
            }

            return new RegisterOptions(registration);
        }

        private object Resolve(Type type, NamedParameterOverloads parameters, ResolveOptions options)
        {
            Registration registration = null;

            lock (_lock)
            {
                if (_registrations.TryGetValue(type, out var list))
                {
                    registration = list.FirstOrDefault();
                }
            }

            // A Func<> type gets no automatic factory here, whereas TinyIoC builds one for Func<T>
            // when T can be resolved.
            if (registration == null && IsEnumerable(type))
            {
                return ResolveAllOf(type.GetGenericArguments()[0]);
            }

            if (registration == null)
            {
                if (options.UnregisteredResolutionAction == UnregisteredResolutionActions.Fail || !IsConstructable(type))
                {
                    throw new TinyIoCResolutionException(type);
                }

                registration = new Registration { ImplementationType = type };
            }

            return Create(type, registration, parameters);
        }

        private object Create(Type type, Registration registration, NamedParameterOverloads parameters)
        {
            if (registration.Instance != null)
            {
                return registration.Instance;
            }

            if (registration.Factory != null)
            {
                return registration.Factory(this, parameters);
            }

            lock (registration)
            {
                if (registration.Instance != null)
                {
                    return registration.Instance;
                }

                var instance = Construct(registration.ImplementationType, parameters);

                if (registration.Singleton)
                {
                    registration.Instance = instance;
                }

                return instance;
            }
        }

        private object Construct(Type type, NamedParameterOverloads parameters)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            Exception lastError = null;

            foreach (var constructor in constructors)
            {
                var arguments = new List<object>();

                try
                {
                    foreach (var parameter in constructor.GetParameters())
                    {
                        if (parameters.TryGetValue(parameter.Name, out var value))
                        {
                            arguments.Add(value);
                        }
                        else if (CanResolve(parameter.ParameterType, ResolveOptions.Default))
                        {
                            arguments.Add(Resolve(parameter.ParameterType, NamedParameterOverloads.Default, ResolveOptions.Default));
                        }
                        else if (parameter.HasDefaultValue)
                        {
                            arguments.Add(parameter.DefaultValue);
                        }
                        else
                        {
                            throw new TinyIoCResolutionException(parameter.ParameterType);
                        }
                    }

                    return constructor.Invoke(arguments.ToArray());
                }
                catch (TinyIoCResolutionException ex)
                {
                    lastError = ex;
                }
            }

            throw new TinyIoCResolutionException(type, lastError);
        }

        private System.Collections.IList ResolveAllOf(Type type)
        {
            List<Registration> registrations;

            lock (_lock)
            {
                registrations = _registrations.TryGetValue(type, out var list) ? list.ToList() : new List<Registration>();
            }

            var all = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));

            foreach (var registration in registrations)
            {
                all.Add(Create(type, registration, NamedParameterOverloads.Default));
            }

            return all;
        }

        private static bool IsEnumerable(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
        }

        private static bool IsConstructable(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && type.GetConstructors().Length > 0;
        }
    }
}
