// Stand-in for the DryIoc package (not served by NuGet): a small working container holding only the
// members this product calls. Services are registered by instance, delegate or implementation type
// (transient or singleton, optionally keyed) and resolved with constructor injection; New<T> builds an
// unregistered type the same way, with parameter values given through Made/Parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DryIoc
{
    public enum IfUnresolved { Throw, ReturnDefault, ReturnDefaultIfNotRegistered }

    public enum RegistrySharing { Share, CloneButKeepCache, CloneAndDropCache }

    public interface IResolver
    {
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved);
        object New(Type concreteType, Made made);
    }

    public interface IResolverContext : IResolver, IDisposable
    {
        bool IsDisposed { get; }
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Func<IResolverContext, object> factory, IReuse reuse, object serviceKey);
    }

    public interface IContainer : IRegistrator, IResolverContext { }

    public interface IReuse { }

    public static class Reuse
    {
        private sealed class ReuseKind : IReuse { }
        public static readonly IReuse Transient = new ReuseKind();
        public static readonly IReuse Singleton = new ReuseKind();
    }

    /// <summary>Container rules; the two switches the product sets concern checks this container does not make.</summary>
    public sealed class Rules
    {
        public static readonly Rules Default = new Rules();
        public Rules WithoutThrowOnRegisteringDisposableTransient() => this;
        public Rules WithCaptureContainerDisposeStackTrace() => this;
    }

    public static class Scope
    {
        public static uint WaitForScopedServiceIsCreatedTimeoutTicks = 2000;
    }

    public sealed class Container : IContainer
    {
        private readonly Dictionary<(Type, object), Func<IResolverContext, object>> registrations = new Dictionary<(Type, object), Func<IResolverContext, object>>();
        private readonly List<IDisposable> created = new List<IDisposable>();

        public Container() : this(null) { }

        public Container(Func<Rules, Rules> configure)
        {
            Rules = configure == null ? Rules.Default : configure(Rules.Default);
        }

        public Rules Rules { get; }

        public bool IsDisposed { get; private set; }

        public void Register(Type serviceType, Func<IResolverContext, object> factory, IReuse reuse, object serviceKey)
        {
            if (reuse == Reuse.Singleton)
            {
                var transient = factory;
                var instance = new Lazy<object>(() => Track(transient(this)));
                factory = _ => instance.Value;
            }
            lock (registrations) registrations[(serviceType, serviceKey)] = factory;
        }

        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved)
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(Container));
            Func<IResolverContext, object> factory;
            lock (registrations) registrations.TryGetValue((serviceType, serviceKey), out factory);
            if (factory != null) return factory(this);
            if (serviceKey == null && serviceType.IsAssignableFrom(typeof(Container))) return this;
            if (ifUnresolved != IfUnresolved.Throw) return null;
            throw new ContainerException("UnableToResolveUnknownService", $"Unable to resolve {serviceType}" + (serviceKey == null ? "" : $" with key {serviceKey}") + ": it is not registered.");
        }

        public object New(Type concreteType, Made made) => Construct(concreteType, made);

        internal object Construct(Type type, Made made)
        {
            var request = new Request(type);
            ConstructorInfo ctor = made?.FactoryMethod?.Invoke(request);
            var candidates = ctor != null ? new[] { ctor } : type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToArray();
            if (candidates.Length == 0) throw new InvalidOperationException($"Unable to create {type}: it has no public constructor.");
            Exception lastError = null;
            foreach (var candidate in candidates)
            {
                var parameters = candidate.GetParameters();
                var arguments = new object[parameters.Length];
                int i = 0;
                try
                {
                    for (; i < parameters.Length; i++)
                        arguments[i] = ResolveParameter(parameters[i], made?.Parameters, request);
                }
                catch (InvalidOperationException exception) when (candidate != candidates.Last())
                {
                    lastError = exception;
                    continue;
                }
                object result;
                try
                {
                    result = candidate.Invoke(arguments);
                }
                catch (TargetInvocationException exception) when (exception.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                    throw;
                }
                foreach (var member in made?.PropertiesAndFields?.Invoke(request) ?? Enumerable.Empty<MemberInfo>())
                {
                    if (member is PropertyInfo property) property.SetValue(result, Resolve(property.PropertyType, null, IfUnresolved.Throw));
                    else if (member is FieldInfo field) field.SetValue(result, Resolve(field.FieldType, null, IfUnresolved.Throw));
                }
                return result;
            }
            throw lastError;
        }

        private object ResolveParameter(ParameterInfo parameter, ParameterSelector selector, Request request)
        {
            var given = selector?.Find(parameter);
            if (given != null) return given(request.Push(parameter.ParameterType));
            var value = Resolve(parameter.ParameterType, null, parameter.HasDefaultValue ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            return value ?? (parameter.HasDefaultValue ? parameter.DefaultValue : null);
        }

        private object Track(object instance)
        {
            if (instance is IDisposable disposable && !ReferenceEquals(instance, this))
                lock (created) created.Add(disposable);
            return instance;
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            IDisposable[] toDispose;
            lock (created) { toDispose = created.ToArray(); created.Clear(); }
            foreach (var disposable in toDispose.Reverse()) disposable.Dispose();
        }
    }

    /// <summary>A resolution failure, named by <see cref="ErrorName"/>.</summary>
    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string errorName, string message) : base(message) { ErrorName = errorName; }

        public string ErrorName { get; }
    }

    /// <summary>What is being resolved: passed to the parameter value delegates.</summary>
    public sealed class Request
    {
        public Request(Type serviceType, Request parent = null)
        {
            ServiceType = serviceType;
            Parent = parent;
        }

        public Type ServiceType { get; }
        public Request Parent { get; }
        internal Request Push(Type serviceType) => new Request(serviceType, this);
    }

    public delegate ConstructorInfo FactoryMethodSelector(Request request);

    public delegate IEnumerable<MemberInfo> PropertiesAndFieldsSelector(Request request);

    /// <summary>How a New call builds its type: constructor choice, parameter values, members to inject.</summary>
    public sealed class Made
    {
        public FactoryMethodSelector FactoryMethod { get; private set; }
        public ParameterSelector Parameters { get; private set; }
        public PropertiesAndFieldsSelector PropertiesAndFields { get; private set; }

        public static Made Of(FactoryMethodSelector factoryMethod = null, ParameterSelector parameters = null,
            PropertiesAndFieldsSelector propertiesAndFields = null, bool isConditionalImlementation = false)
            => new Made { FactoryMethod = factoryMethod, Parameters = parameters, PropertiesAndFields = propertiesAndFields };

        public static implicit operator Made(ParameterSelector parameters) => Of(parameters: parameters);
    }

    /// <summary>
    /// Parameter values given by position or by type; each Type/Position call returns a new selector. A position or an
    /// exact type wins over a type the value only fits (an object parameter takes no type rule).
    /// </summary>
    public sealed class ParameterSelector
    {
        private readonly (Func<ParameterInfo, bool> exact, Func<ParameterInfo, bool> fits, Func<Request, object> value)[] rules;

        internal ParameterSelector((Func<ParameterInfo, bool>, Func<ParameterInfo, bool>, Func<Request, object>)[] rules) => this.rules = rules;

        internal ParameterSelector With(Func<ParameterInfo, bool> exact, Func<ParameterInfo, bool> fits, Func<Request, object> value)
            => new ParameterSelector(rules.Concat(new[] { (exact, fits, value) }).ToArray());

        internal Func<Request, object> Find(ParameterInfo parameter)
        {
            for (int i = rules.Length - 1; i >= 0; i--)
                if (rules[i].exact(parameter)) return rules[i].value;
            for (int i = rules.Length - 1; i >= 0; i--)
                if (rules[i].fits(parameter)) return rules[i].value;
            return null;
        }
    }

    public static class Parameters
    {
        public static ParameterSelector Of => new ParameterSelector(Array.Empty<(Func<ParameterInfo, bool>, Func<ParameterInfo, bool>, Func<Request, object>)>());

        public static ParameterSelector Type<T>(this ParameterSelector source, Func<Request, T> getValue)
            => source.With(p => p.ParameterType == typeof(T),
                p => p.ParameterType != typeof(object) && p.ParameterType.IsAssignableFrom(typeof(T)), r => getValue(r));

        public static ParameterSelector Position(this ParameterSelector source, int position, Func<Request, object> getValue)
            => source.With(p => p.Position == position, _ => false, getValue);
    }

    public static class Registrator
    {
        public static void RegisterInstance<T>(this IRegistrator registrator, T instance, object serviceKey = null)
            => registrator.Register(typeof(T), _ => instance, Reuse.Transient, serviceKey);

        public static void RegisterDelegate<T>(this IRegistrator registrator, Func<IResolverContext, T> factory, IReuse reuse = null, object serviceKey = null)
            => registrator.Register(typeof(T), r => factory(r), reuse ?? Reuse.Transient, serviceKey);

        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null, Made made = null, object serviceKey = null)
            where TImplementation : TService
            => registrator.Register(typeof(TService), r => r.New(typeof(TImplementation), made), reuse ?? Reuse.Transient, serviceKey);
    }

    public static class Resolver
    {
        public static T Resolve<T>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (T)resolver.Resolve(typeof(T), null, ifUnresolved);

        public static T Resolve<T>(this IResolver resolver, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw)
            => (T)resolver.Resolve(typeof(T), serviceKey, ifUnresolved);
    }

    public static class ContainerTools
    {
        public static T New<T>(this IResolver container, Made made = null, RegistrySharing registrySharing = RegistrySharing.CloneButKeepCache)
            => (T)container.New(typeof(T), made);

        public static object New(this IResolver container, Type concreteType, Made made = null, RegistrySharing registrySharing = RegistrySharing.CloneButKeepCache)
            => container.New(concreteType, made);
    }
}
