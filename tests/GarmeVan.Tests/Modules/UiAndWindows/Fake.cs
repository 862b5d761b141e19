using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarmeVan.Tests.Modules.UiAndWindows
{
    /// <summary>A collaborator behind its contract: answers the members it is told to, records calls and setters, raises events.</summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
        private readonly Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, Delegate> events = new Dictionary<string, Delegate>();

        public static Fake<T> New(out T proxy)
        {
            proxy = Create<T, Fake<T>>();
            return (Fake<T>)(object)proxy;
        }

        /// <summary>Answers a method, or a property by "get_Name".</summary>
        public Fake<T> Answer(string member, object value)
        {
            answers[member] = _ => value;
            return this;
        }

        public void Raise(string eventName, params object[] args)
        {
            events.TryGetValue(eventName, out var handler);
            handler?.DynamicInvoke(args);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
            {
                Calls.Add((method.Name, args));
                if (method.Name.StartsWith("add_"))
                    events[method.Name.Substring(4)] = Delegate.Combine(events.TryGetValue(method.Name.Substring(4), out var d) ? d : null, (Delegate)args[0]);
                else if (method.Name.StartsWith("remove_") && events.TryGetValue(method.Name.Substring(7), out var r))
                    events[method.Name.Substring(7)] = Delegate.Remove(r, (Delegate)args[0]);
            }

            if (answers.TryGetValue(method.Name, out var answer))
                return answer(args);
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
