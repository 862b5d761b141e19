/*
 * Fluent logging builder: the facility, type, argument and level members each return an
 * ILogContext, so calls chain, and Log ends the chain with the data to record. Arguments takes
 * object values, unlike the string dictionaries of ILogger.
 */
using System.Collections.Generic;

namespace GarmeVan.Common.Contracts.Logger
{
    public interface ILogContext
    {
        ILogContext Facility(string facility);

        ILogContext Type(LogType type);

        ILogContext Argument(string name, object value);

        ILogContext Arguments(Dictionary<string, object> values);

        ILogContext Verbose { get; }

        ILogContext Debug { get; }

        ILogContext Info { get; }

        ILogContext Warn { get; }

        ILogContext Error { get; }

        ILogContext Fatal { get; }

        ILogContext ShouldNotHappen { get; }

        void Log(params object[] data);
    }
}
