// Stand-in for Fclp.FluentCommandLineParser (package FluentCommandLineParser, not served): long options given as
// "--name value", "-name value", "/name value" or "--name=value" / "--name:value" reach their callback converted to T;
// an option that is not given reaches it with its default, when one is set.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fclp
{
    public class FluentCommandLineParser
    {
        private readonly List<IOption> options = new List<IOption>();

        public ICommandLineOptionFluent<T> Setup<T>(string longOption)
        {
            var option = new Option<T>(longOption);
            options.Add(option);
            return option;
        }

        public ICommandLineParserResult Parse(string[] args)
        {
            var result = new ParserResult();
            foreach (IOption option in options)
            {
                string value = null;
                bool found = false;
                for (int i = 0; i < args.Length && !found; i++)
                {
                    string arg = args[i];
                    string name = arg.StartsWith("--") ? arg.Substring(2) : arg.StartsWith("-") || arg.StartsWith("/") ? arg.Substring(1) : null;
                    if (name == null)
                    {
                        continue;
                    }
                    int sep = name.IndexOfAny(new[] { '=', ':' });
                    if (sep >= 0)
                    {
                        found = string.Equals(name.Substring(0, sep), option.LongName, StringComparison.Ordinal);
                        value = name.Substring(sep + 1);
                    }
                    else if (string.Equals(name, option.LongName, StringComparison.Ordinal))
                    {
                        found = true;
                        value = i + 1 < args.Length ? args[i + 1] : null;
                    }
                }
                try
                {
                    if (found)
                    {
                        option.Bind(value);
                    }
                    else
                    {
                        option.BindDefault();
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    result.HasErrors = true;
                }
            }
            return result;
        }

        private interface IOption
        {
            string LongName { get; }

            void Bind(string value);

            void BindDefault();
        }

        private sealed class Option<T> : IOption, ICommandLineOptionFluent<T>
        {
            private Action<T> callback;
            private T defaultValue;
            private bool hasDefault;

            public Option(string longName) => LongName = longName;

            public string LongName { get; }

            public ICommandLineOptionFluent<T> Callback(Action<T> callback)
            {
                this.callback = callback;
                return this;
            }

            public ICommandLineOptionFluent<T> SetDefault(T value)
            {
                defaultValue = value;
                hasDefault = true;
                return this;
            }

            public void Bind(string value) => callback?.Invoke((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));

            public void BindDefault()
            {
                if (hasDefault)
                {
                    callback?.Invoke(defaultValue);
                }
            }
        }

        private sealed class ParserResult : ICommandLineParserResult
        {
            public bool HasErrors { get; set; }
        }
    }

    public interface ICommandLineOptionFluent<T>
    {
        ICommandLineOptionFluent<T> Callback(Action<T> callback);

        ICommandLineOptionFluent<T> SetDefault(T value);
    }

    public interface ICommandLineParserResult
    {
        bool HasErrors { get; }
    }
}
