namespace Dralevio.Longinus.Client.Net
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Creates jobs through the job creators added to it: the first that supports a job name makes the job.
    /// </summary>
    public class k_ProxyClientJobCreator : IProxyClientJobCreator
    {
        private readonly List<IClientJobCreator> creators = new List<IClientJobCreator>();

        public string[] SupportedJobs
        {
            get
            {
                lock (this.creators)
                    return this.creators.SelectMany(c => c.SupportedJobs).Distinct().ToArray();
            }
        }

        public void AddJobCreator(IClientJobCreator ak_JobCreator)
        {
            lock (this.creators)
                this.creators.Add(ak_JobCreator);
        }

        public bool RemoveJobCreator(IClientJobCreator ak_JobCreator)
        {
            lock (this.creators)
                return this.creators.Remove(ak_JobCreator);
        }

        public IClientJob Create(string as_Name)
        {
            IClientJobCreator creator;
            lock (this.creators)
                creator = this.creators.FirstOrDefault(c => c.IsSupported(as_Name));
            return creator?.Create(as_Name);
        }

        public bool IsSupported(string as_Name)
        {
            lock (this.creators)
                return this.creators.Any(c => c.IsSupported(as_Name));
        }
    }
}
