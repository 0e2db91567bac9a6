// Stand-in for the maker's framework: the object factory that hands out the program's collaborators.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zentevik.GALNENIA.SpeechExec.Core
{
    /// <summary>
    /// Creates the collaborators of the program. An instance that the host registered is handed out
    /// for its type; else a shared instance when asked for a singleton, else a new instance.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, object> _registeredInstances = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the registered instance of T, else the shared one (singleton), else a new one made
        /// with the constructor that fits args.
        /// </summary>
        public static T GetInstance<T>(bool singleton = false, params object[] args)
        {
            lock (_lock)
            {
                object instance;
                if (_registeredInstances.TryGetValue(typeof(T), out instance))
                {
                    return (T)instance;
                }
                if (singleton)
                {
                    if (!_singletons.TryGetValue(typeof(T), out instance))
                    {
                        instance = CreateInstance(typeof(T), args);
                        _singletons[typeof(T)] = instance;
                    }
                    return (T)instance;
                }
            }
            return (T)CreateInstance(typeof(T), args);
        }

        /// <summary>
        /// Returns the registered instance of TInterface, else a new TImplementation.
        /// </summary>
        public static TInterface GetInstance<TInterface, TImplementation>() where TImplementation : TInterface
        {
            lock (_lock)
            {
                object instance;
                if (_registeredInstances.TryGetValue(typeof(TInterface), out instance))
                {
                    return (TInterface)instance;
                }
            }
            return (TInterface)CreateInstance(typeof(TImplementation), new object[0]);
        }

        /// <summary>
        /// True when an instance of T is registered.
        /// </summary>
        public static bool ContainsInstance<T>()
        {
            lock (_lock)
            {
                return _registeredInstances.ContainsKey(typeof(T));
            }
        }

        /// <summary>
        /// Registers the instance handed out for T from now on; null removes the registration.
        /// </summary>
        public static void RegisterInstance<T>(T instance)
        {
            lock (_lock)
            {
                if (instance == null)
                {
                    _registeredInstances.Remove(typeof(T));
                }
                else
                {
                    _registeredInstances[typeof(T)] = instance;
                }
            }
        }

        private static object CreateInstance(Type type, object[] args)
        {
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args ?? new object[0], null);
        }
    }
}
