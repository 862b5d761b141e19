/*
 * Exception raised for a target, carrying the target name and an integer code alongside the
 * message and an optional inner exception.
 */
namespace Dralevio.Framework.Net.DataSources
{
    using System;

    public class TargetException : DataSourceException
    {
        public TargetException(string targetName, string message, int code) : base(message)
        {
            this.Code = code;
            this.TargetName = targetName;
        }

        public TargetException(string targetName, string message, int code, Exception inner) : base(message, inner)
        {
            this.Code = code;
            this.TargetName = targetName;
        }

        public int Code { get; }

        public string TargetName { get; }
    }
}
