using System.Collections.Generic;
using System.Linq;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
    /// <summary>
    /// A configuration source holding readers ordered by priority and one writer.
    /// </summary>
    public abstract class k_ConfigurationSourceBase : IConfigurationSource
    {
        private readonly List<k_ReaderInfo> mk_Readers = new List<k_ReaderInfo>();

        public IEnumerable<k_ReaderInfo> ReaderInfos
        {
            get { return mk_Readers.OrderBy(r => r.Priority).ToList(); }
        }

        public IConfigurationElementWriter Writer { get; private set; }

        public void AddReader(IConfigurationElementReader ak_Reader, bool ab_Required, int ai_Priority)
        {
            mk_Readers.Add(new k_ReaderInfo { Reader = ak_Reader, Required = ab_Required, Priority = ai_Priority });
        }

        public void RemoveReader(IConfigurationElementReader ak_Reader)
        {
            mk_Readers.RemoveAll(r => r.Reader == ak_Reader);
        }

        public void SetWriter(IConfigurationElementWriter ak_Writer)
        {
            Writer = ak_Writer;
        }

        public virtual void PreRead() { }
        public virtual void PostRead() { }
        public virtual void PreWrite() { }
        public virtual void PostWrite() { }
    }

    public class k_ConfigurationSource : k_ConfigurationSourceBase
    {
    }
}
