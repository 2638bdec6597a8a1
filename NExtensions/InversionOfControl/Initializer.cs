using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Collections;

using GalaSoft.MvvmLight;


using System.Windows;


namespace NExtensions.InversionOfControl
{
    /// <summary>
    /// Helper for initializing IoC bindings
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// The custom services
        /// </summary>
        private static List<IAppService> customServices = new List<IAppService>();


        /// <summary>
        /// Gets a type and all of its parent types.
        /// </summary>
        /// <param name="childType">Type of the child.</param>
        /// <returns>An Enumerable containing the given type and all of its parent types.</returns>
        public static IEnumerable<Type> Ancestors(this Type childType)
        {
            var currentType = childType;
            while (currentType != null && currentType != typeof(object))
            {
                yield return currentType;
                currentType = currentType.BaseType;
            }
        }

        /// <summary>
        /// Initializes the specified base types to register.
        /// </summary>
        /// <param name="baseTypesToregister">The base types to register.</param>
        /// <param name="assemblies">The assemblies.</param>
        public static void Initialize(IEnumerable<Type> baseTypesToregister, params Assembly[] assemblies)
        {
            // initialize assemblies
            InitializeAssemblies(assemblies);

            // register base types
            if (baseTypesToregister != null && baseTypesToregister.Any())
            {
                // Only strict subclasses are picked up, so a base type listed here is never itself
                // registered, and interfaces in the list match nothing because IsSubclassOf
                // ignores them.
                var newTypes = (from _ in (from a in assemblies from t in a.GetTypes() select t) where baseTypesToregister.Any(baseType => _.IsSubclassOf(baseType)) select _);

                foreach (var type in newTypes)
                {
                    // Inherited attributes count, so a subclass of a [Singleton] class is also
                    // bound as a singleton.
                    if (type.GetCustomAttributes(typeof(SingletonAttribute), true).Any())
                    {
                        IoC.RegisterSingleton(type, type);    
                    }
                    else
                    {
                        IoC.Register(type, type);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes all assemblies and IModuleInitializers and instances of IAppService.
        /// </summary>
        /// <param name="assemblies">All assemblies to initialize.</param>
        public static void InitializeAssemblies(params Assembly[] assemblies)
        {
            // preinitialize all IModuleInitializers
            var initializers = PreInitModuleInitializers(assemblies).ToArray();

            // register interfaces with only one implementor
            AutoInitIoCForInterfacesWithOneSetupIn(assemblies);

            // initialize all assemblies
            Array.ForEach(assemblies, IoC.RegisterAssembly);

            // initialize all types that implement IAppService interface
            InitServices(assemblies);
            InitCustomServices(assemblies);

            // finally initialize all IModuleInitializers
            PostInitModuleInitializers(initializers);
        }

        /// <summary>
        /// Same order as InitializeAssemblies but without assembly registration or service startup,
        /// so IoC.Get(string) cannot fall back to these assemblies.
        /// </summary>
        public static void InitializeAssembliesWithoutServices(params Assembly[] assemblies)
        {
            // preinitialize all IModuleInitializers
            var initializers = PreInitModuleInitializers(assemblies).ToArray();

            // register interfaces with only one implementor
            AutoInitIoCForInterfacesWithOneSetupIn(assemblies);

            // finally initialize all IModuleInitializers
            PostInitModuleInitializers(initializers);
        }

        /// <summary>
        /// An interface is bound only when exactly one non-interface type in the given assemblies
        /// implements it; with zero or several, nothing is bound and resolving it is left to the
        /// container.
        /// </summary>
        private static void AutoInitIoCForInterfacesWithOneSetupIn(Assembly[] assemblies)
        {
            var interfaces = assemblies.SelectMany(a => a.GetTypes().Where(t => t.IsInterface)).ToArray();
            var classes = assemblies.SelectMany(a => a.GetTypes().Where(t => !t.IsInterface)).ToArray();

            foreach (var interfaceToCheckIfHasJust1Implementor in interfaces)
            {
                var iface = interfaceToCheckIfHasJust1Implementor;

                // Skips interfaces already resolvable, so an explicit binding made earlier,
                // including one from a PreInitialize call, is never overridden.
                if (IoC.IsRegistered(iface)) continue;

                // Abstract classes count as implementors too, so an abstract base plus one
                // concrete class blocks auto-binding.
                var matchingClasses = classes.Where(t => t.GetInterfaces().Contains(iface)).ToArray();
                if (matchingClasses.Count() == 1)
                {
                    var matchingClass = matchingClasses.Single();
                    // Application services are bound as singletons so the instance started below
                    // is the one every consumer receives.
                    if (matchingClass.GetCustomAttributes(typeof(SingletonAttribute), true).Any() ||
                        matchingClass.GetInterfaces().Contains(typeof(IApplicationService)))
                    {
                        IoC.RegisterSingleton(interfaceToCheckIfHasJust1Implementor, matchingClass);
                    }
                    else
                    {
                        IoC.Register(interfaceToCheckIfHasJust1Implementor, matchingClass);
                    }
                }
            }
        }

        private static int GetPriority(Type type)
        {
            var priority = type.GetCustomAttributes(typeof(PriorityAttribute), true)
                               .OfType<PriorityAttribute>()
                               .FirstOrDefault();

            // Types without the attribute get 0; higher values start first, so negative priorities
            // start after unmarked services.
            return priority != null ? priority.Priority : 0;
        }

        /// <summary>
        /// Initializes and starts the services implementing <see cref="IApplicationService"/> in the given assemblies.
        /// </summary>
        /// <param name="assemblies">The assemblies.</param>
        private static void InitServices(Assembly[] assemblies)
        {
            // can only run in a Silverlight application
            if (Application.Current == null) return;

            var allServiceTypes = from a in assemblies
                                  from t in a.GetTypes()
                                  where t.GetInterfaces().Contains(typeof(IApplicationService))
                                  select t;

            var instantiatedTypes =
                Application.Current.ApplicationLifetimeObjects.OfType<object>().Select(a => a.GetType()).ToList();

            // Types already in ApplicationLifetimeObjects are skipped, so a service declared in
            // App.xaml is never created a second time.
            foreach (var serviceType in allServiceTypes.Except(instantiatedTypes).OrderByDescending(GetPriority))
            {
                // Picks the first resolvable interface; with several, which one is rebound depends
                // on interface order.
                var iface = serviceType.GetInterfaces().FirstOrDefault(interfaceType => IoC.IsRegistered(interfaceType));
                
                IApplicationService service;
                if (iface != null)
                {
                    // we've previously determined that there's only one class that implements said interface 
                    service = (IApplicationService)IoC.Get(iface);
                    // Rebinding to the resolved instance keeps later Get calls on this interface
                    // returning the started object even when the original binding was transient.
                    IoC.Unregister(iface);
                    IoC.Register(iface, service);
                }
                else 
                {
                    service = (IApplicationService)IoC.Get(serviceType);
                }

                var type = service.GetType();

                // The resolved type can differ from serviceType when the interface is bound to
                // another class, so the check uses the actual instance type.
                if (!instantiatedTypes.Contains(type))
                {
                    Application.Current.ApplicationLifetimeObjects.Add(service);
                    instantiatedTypes.Add(type);
                }
            }
        }

        private static void InitCustomServices(Assembly[] assemblies)
        {
            if (Application.Current == null) return;

            var startList = new List<IAppService>();

            var allServiceTypes = from a in assemblies
                                  from t in a.GetTypes()
                                  where t.GetInterfaces().Contains(typeof(IAppService))
                                  select t;

            // customServices is static, so services started by an earlier call are skipped on
            // later calls.
            var instantiatedTypes = customServices.Select(a => a.GetType()).ToList();

            foreach (var serviceType in allServiceTypes.Except(instantiatedTypes).OrderByDescending(GetPriority))
            {
                var iface =
                    serviceType.GetInterfaces().FirstOrDefault(IoC.IsRegistered);

                IAppService service;
                if (iface != null)
                {
                    // we've previously determined that there's only one class that implements said interface 
                    service = (IAppService)IoC.Get(iface);
                    IoC.Unregister(iface);
                    IoC.Register(iface, service);
                }
                else
                {
                    service = (IAppService)IoC.Get(serviceType);
                }

                var type = service.GetType();

                if (!instantiatedTypes.Contains(type))
                {
                    customServices.Add(service);
                    instantiatedTypes.Add(type);
                    startList.Add(service);
                }
            }

            // Start runs only after every service is resolved and registered, in priority order,
            // so a starting service can already resolve the others.
            startList.ForEach(a => a.Start());
        }

        /// <summary>
        /// Calls PostInitialize to all given IModuleInitializers.
        /// </summary>
        /// <param name="initializers">The initializers.</param>
        private static void PostInitModuleInitializers(IEnumerable<IModuleInitializer> initializers)
        {
            foreach (var module in initializers)
            {
                module.PostInitialize();
            }
        }

        /// <summary>
        /// Gets all IModuleInitializer Types in the given assemblies.
        /// </summary>
        /// <param name="assemblies">The assemblies.</param>
        /// <returns>The returning collection.</returns>
        private static IEnumerable<IModuleInitializer> PreInitModuleInitializers(Assembly[] assemblies)
        {
            // Every implementor needs a public parameterless constructor; PreInitialize runs
            // lazily, so the caller must enumerate the sequence, as ToArray does.
            foreach (var t in (from a in assemblies from t in a.GetTypes() where t.GetInterfaces().Contains(typeof(IModuleInitializer)) select t))
            {
                var module = (IModuleInitializer)Activator.CreateInstance(t);
                module.PreInitialize();
                yield return module;
            }
        }
    }
}
