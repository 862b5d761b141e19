using System;

namespace Dralevio.Framework.Diagnostic
{
    public static class LoggerFactoryExtensions
    {
        /// <summary>Creates a logger named after the given type.</summary>
        public static ILogger Create(this ILoggerFactory factory, Type type) => factory.Create(type.Name);

        /// <summary>Creates a logger named after <typeparamref name="T"/>.</summary>
        public static ILogger Create<T>(this ILoggerFactory factory) => factory.Create(typeof(T));
    }
}
