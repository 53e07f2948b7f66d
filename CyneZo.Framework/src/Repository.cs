using System;
using System.Collections.Generic;

namespace CyneZo.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        /// <summary>
        /// serviceId must be Guid text; a malformed string makes new Guid throw FormatException.
        /// </summary>
        public ServiceAttribute(string serviceId, bool licRequired)
        {
            this.ServiceId = new Guid(serviceId);
            this.LicenseRequired = licRequired;
        }

        public bool LicenseRequired
        {
            get;
            set;
        }

        public Guid ServiceId { get; set; }
    }

    /// <summary>
    /// Base that hands out instances of types derived from Src, either one shared instance per type
    /// or a new one on each call.
    /// </summary>
    public abstract class Repository<Src>
    {
        private bool isUnique = true;

        protected Repository(bool isUnique)
        {
            this.isUnique = isUnique;
        }

        public T GetInstance<T>() where T : Src
        {
            // The shared path needs a single non-public constructor and passes Unique's license
            // check; the other path calls T's public parameterless constructor every time.
            if (isUnique)
                return Unique.GetInstance<T>();
            else
                return (T)Activator.CreateInstance(typeof(T));
        }
    }

    /// <summary>
    /// Its own attribute requires a license, so the first access to Internal fails unless the
    /// license holds this id.
    /// </summary>
    [Service("48CF67FC-70ED-42EE-9F47-A6040C46CA4B", true)]
    public class ServiceRepository : Repository<IService>, IServiceProvider
    {
        #region Fields

        static readonly object locker = new object();
        static ServiceRepository inner;
        /// <summary>
        /// Interface-to-implementation pairs, guarded by locking this dictionary itself.
        /// </summary>
        Dictionary<Type, Type> typeMaps = new Dictionary<Type, Type>();

        #endregion

        #region Ctor
        ServiceRepository()
            : base(true)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lazily fetches the one repository instance under a static lock.
        /// </summary>
        static ServiceRepository Internal
        {
            get
            {
                lock (locker)
                {
                    if (inner == null)
                        inner = Unique.GetInstance<ServiceRepository>();

                    return inner;
                }
            }
        }

        #endregion

        #region Load method
        [Obsolete()]
        public static void AddTypeMap<TInterface, TImplementor>()
            where TImplementor : TInterface
        {
            Internal.AddTypeMap(typeof(TInterface), typeof(TImplementor));
        }

        /// <summary>
        /// A later Register for the same interface replaces the earlier pair.
        /// </summary>
        public static void Register<TInterface, TImplementor>()
            where TImplementor : TInterface
        {
            Internal.AddTypeMap(typeof(TInterface), typeof(TImplementor));
        }

        public static void Register(Logging.ILogger logger)
        {
            // Loggers do not enter typeMaps; they go to LoggingService and its duplicate rules.
            Logging.LoggingService.Instance.RegisterLogger(logger);
        }
        #endregion

        #region Get method
        public static T GetService<T>()
        {
            return (T)Internal.GetService(typeof(T));
        }
        #endregion

        #region Methods

        #region Load method
        void AddTypeMap(Type src, Type trg)
        {
            // The same lock as GetService, so a Register on another thread can't corrupt the map.
            lock (typeMaps)
                typeMaps[src] = trg;
        }

        private void _AddTypeMap<TInterface, TImplementor>()
            where TImplementor : TInterface
        {
            AddTypeMap(typeof(TInterface), typeof(TImplementor));
        }
        #endregion

        #region Get method

        public object GetService(Type serviceInterface)
        {
            Type to;

            lock (typeMaps)
            {
                if (!typeMaps.TryGetValue(serviceInterface, out to))
                {
                    if (serviceInterface.IsInterface == false)
                        throw new NotSupportedException("A service instance can not created for " + serviceInterface.ToString());

                    int idx = serviceInterface.FullName.LastIndexOf(".") + 1;
                    if (idx > 1)
                    {
                        string typeName = serviceInterface.FullName.Substring(idx);
                        if (serviceInterface.Name.StartsWith("I"))
                            typeName = typeName.Substring(1);
                        Type ntype = Type.GetType(serviceInterface.FullName.Substring(0, idx) + typeName, false);
                        if (ntype != null)
                        {
                            AddTypeMap(serviceInterface, ntype);
                            // Stores the found pair and recurses. The lock is reentrant on the
                            // same thread, so the second pass finds the pair in the map.
                            return GetService(serviceInterface);
                        }
                    }

                    throw new Exceptions.NTypeMapKeyNotFoundException(serviceInterface);
                }
            }
            // Created after the lock is left: a constructor running under Unique's lock may ask for a service
            // while another thread waits here for Unique's lock.
            return Unique.GetInstance(to);
        }

        #endregion

        #endregion
    }

}
