using System.Collections.Generic;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
    /// <summary>
    /// Where a configuration is read from (readers in priority order) and written to.
    /// </summary>
    public interface IConfigurationSource
    {
        IEnumerable<k_ReaderInfo> ReaderInfos { get; }
        IConfigurationElementWriter Writer { get; }
        void PreRead();
        void PostRead();
        void PreWrite();
        void PostWrite();
    }

    public class k_ReaderInfo
    {
        public IConfigurationElementReader Reader { get; set; }
        public bool Required { get; set; }
        public int Priority { get; set; }
    }
}
