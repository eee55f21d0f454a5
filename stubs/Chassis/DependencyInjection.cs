// Stand-in for the in-house chassis: dependency injection (a CRTP factory over the Unity container)
// that registers the chassis services, the [ConfigSection] configs and the service's own types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataAccess;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer;
using Microsoft.Extensions.Configuration;
using Unity;
using Unity.Resolution;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyResolver
    {
        T Resolve<T>(string name);

        T Resolve<T>(params Tuple<string, object>[] overrides);
    }

    public abstract class DependencyFactoryBase<TSelf> : IDependencyResolver
        where TSelf : DependencyFactoryBase<TSelf>, new()
    {
        private static readonly Lazy<TSelf> instance = new Lazy<TSelf>(() => new TSelf());

        private readonly IUnityContainer container = new UnityContainer();
        private readonly List<Action> initializeActions = new List<Action>();

        internal readonly List<Type> ServiceTypes = new List<Type>();

        protected DependencyFactoryBase()
        {
        }

        public static TSelf Instance => instance.Value;

        public void Initialize(IConfiguration configuration)
        {
            this.initializeActions.Clear();
            this.ServiceTypes.Clear();

            this.container.RegisterInstance<IConfiguration>(configuration);
            this.container.RegisterInstance<IDependencyResolver>(this);
            this.container.RegisterSingleton<IMessageBroker, RedisMessageBroker>();
            this.container.RegisterInstance(Bind<TcpClientConfig>(configuration, "TcpClient"));
            this.container.RegisterSingleton<ITcpClient, TcpClient>();
            this.container.RegisterSingleton<IStatusMap, InMemoryStatusMap>();
            this.container.RegisterSingleton<IJsonSerializer, NewtonsoftJsonSerializer>();
            this.container.RegisterSingleton<ICrypter, PlainCrypter>();
            this.container.RegisterInstance<IDatabaseConfig>(Bind<DatabaseConfig>(configuration, "Database"));
            this.container.RegisterType<IRestClient, RestClient>();

            foreach (var type in typeof(TSelf).Assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<ConfigSectionAttribute>();
                if (attribute?.InterfaceType != null)
                {
                    var section = configuration.GetSection(type.Name);
                    this.container.RegisterInstance(attribute.InterfaceType, section.Get(type) ?? Activator.CreateInstance(type));
                }
            }

            this.OnInitialize();

            foreach (var action in this.initializeActions.ToList())
            {
                action();
            }
        }

        protected virtual void OnInitialize()
        {
        }

        public void RegisterConfig<TI, TC>() where TC : TI, new()
        {
            var sectionName = typeof(TC).GetCustomAttribute<ConfigSectionAttribute>()?.SectionName ?? typeof(TC).Name;
            var configuration = this.container.Resolve<IConfiguration>();
            this.container.RegisterInstance<TI>(Bind<TC>(configuration, sectionName));
        }

        public void RegisterType<TI, TC>() where TC : TI
        {
            this.container.RegisterType<TI, TC>();
        }

        public void RegisterType<TI, TC>(string name) where TC : TI
        {
            this.container.RegisterType<TI, TC>(name);
        }

        public void RegisterTypeAsSingleton<TI, TC>() where TC : TI
        {
            this.container.RegisterSingleton<TI, TC>();
        }

        public void RegisterTypeAsSingleton<TI, TC>(string name) where TC : TI
        {
            this.container.RegisterSingleton<TI, TC>(name);
        }

        public void RegisterService<T>()
        {
            this.container.RegisterSingleton<T>();
            if (!this.ServiceTypes.Contains(typeof(T)))
            {
                this.ServiceTypes.Add(typeof(T));
            }
        }

        public void AddInitializeAction(Action action)
        {
            this.initializeActions.Add(action);
        }

        public T Resolve<T>()
        {
            return this.container.Resolve<T>();
        }

        public T Resolve<T>(string name)
        {
            return this.container.Resolve<T>(name);
        }

        public T Resolve<T>(params Tuple<string, object>[] overrides)
        {
            return this.container.Resolve<T>(overrides.Select(o => (ResolverOverride)new ParameterOverride(o.Item1, o.Item2)).ToArray());
        }

        internal object Resolve(Type type)
        {
            return this.container.Resolve(type);
        }

        internal IEnumerable<T> ResolveAll<T>()
        {
            return this.container.ResolveAll<T>();
        }

        private static T Bind<T>(IConfiguration configuration, string sectionName) where T : new()
        {
            return configuration.GetSection(sectionName).Get<T>() ?? new T();
        }
    }
}
