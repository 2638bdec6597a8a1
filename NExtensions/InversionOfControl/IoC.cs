/*
 * A static facade over a single Ninject kernel. The Register methods add bindings and record the
 * bound type in registeredTypes, which Get(string) and IsRegistered(string) search by name.
 * registeredAssemblies serves as a fallback for name lookups. The Get methods resolve through the
 * kernel, and Unregister removes both the bindings and the recorded type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ninject;
using System.Linq;

namespace NExtensions.InversionOfControl
{
    public static class IoC
    {
        private static Ninject.StandardKernel container = new StandardKernel();
        private static List<Type> registeredTypes = new List<Type>();
        private static List<Assembly> registeredAssemblies = new List<Assembly>();

        public static void RegisterAssembly(Assembly assembly)
        {
            // Duplicates are ignored, so each assembly is searched at most once per name lookup.
            if (!registeredAssemblies.Contains(assembly))
                registeredAssemblies.Add(assembly);
        }

        public static void Buildup<T>(T t)
        {
            // Injects dependencies into an object created elsewhere, rather than creating it
            // through the kernel.
            container.Inject(t);
        }
        public static void Clear()
        {
            // registeredAssemblies survives Clear, so name lookups still search assemblies
            // registered before it. The old kernel is disposed with its singletons.
            container.Dispose();
            container = new StandardKernel();
            registeredTypes = new List<Type>();
        }

        public static T Get<T>() where T : class
        {
            return container.Get<T>();
        }

        public static T Get<T>(params Ninject.Parameters.IParameter[] parameters) where T : class
        {
            return container.Get<T>(parameters);
        }

        public static object Get(Type type)
        {
            return container.Get(type);
        }

        public static object Get(string typeName)
        {
            // Recorded types match on either the short Name or the FullName, and the first
            // recorded match wins. The assembly fallback uses GetType with throwOnError false, so
            // it needs a namespace-qualified name and yields null instead of throwing.
            var type = registeredTypes.FirstOrDefault(a => a.Name == typeName || a.FullName == typeName);
            if (type == null)
            {
                foreach (var assembly in registeredAssemblies)
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                        break;
                }
                if (type == null)
                {
                    return null;
                }
            }
            return Get(type);
        }

        public static bool IsRegistered<T>()
        {
            return IsRegistered(typeof(T));
        }
        public static bool IsRegistered(Type type)
        {
            // Asks the kernel whether it can satisfy a request for the type. The constraint
            // accepts every binding, and the request is neither optional nor unique.
            return container.CanResolve(container.CreateRequest(type, binding => true, Enumerable.Empty<Ninject.Parameters.IParameter>(), false, false));           
        }

        public static bool IsRegistered(string typeName)
        {
            // Checks only recorded short Names, not FullName and not the kernel itself.
            return registeredTypes.Any(a => a.Name == typeName);
        }

        public static void Register<TFrom, TTo>() where TTo : TFrom 
            where TFrom : class
        {
            // There is no duplicate check, so a type can appear more than once. Unregister's
            // RemoveAll drops every copy.
            registeredTypes.Add(typeof(TFrom));
            container.Bind<TFrom>().To<TTo>();
        }

        public static void Register(Type from, Type to)
        {
            registeredTypes.Add(from);
            container.Bind(from).To(to);
        }

        public static void Register(Type from, object instance)
        {
            registeredTypes.Add(from);
            // ToConstant makes every Get for the type return this same instance.
            container.Bind(from).ToConstant(instance);
        }

        public static void Register<T>(T instance)
        {
            // Tracks the runtime type but binds T, so the runtime type is bound to the same
            // instance for the name lookup to find it.
            registeredTypes.Add(instance.GetType());
            container.Bind<T>().ToConstant(instance);
            if (instance.GetType() != typeof(T))
                container.Bind(instance.GetType()).ToConstant(instance);
        }

        public static void RegisterSingleton(Type from, Type to)
        {
            registeredTypes.Add(from);
            // The kernel creates one instance on the first Get and returns it afterwards. After
            // Clear, a new kernel starts with none.
            container.Bind(from).To(to).InSingletonScope();
        }

        /// <summary>
        /// Unregister the given interface type
        /// </summary>
        /// <param name="interfaceType">type of interface</param>
        public static void Unregister(Type interfaceType)
        {
            // Removes the bindings on the container and the type from registeredTypes.
            registeredTypes.RemoveAll(a => a == interfaceType);
            foreach (var binding in container.GetBindings(interfaceType).ToList())
                container.RemoveBinding(binding);
        }
    }
}
