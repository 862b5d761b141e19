namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using Dralevio.Longinus.Common;

    /// <summary>
    /// The server's jobs this client holds, by job index; persistent jobs are saved to a file and made again through the
    /// job creator when loaded.
    /// </summary>
    public class k_ClientJobManager : IClientJobManager
    {
        private sealed class Stored
        {
            public string Name { get; set; }
            public string JobIdx { get; set; }
            public Dictionary<string, string> Arguments { get; set; }
            public e_JobExecutionState State { get; set; }
            public ushort Progress { get; set; }
        }

        private readonly List<IClientJob> jobs = new List<IClientJob>();
        private readonly string filePath;
        private readonly IClientJobCreator jobCreator;

        public k_ClientJobManager(string filePath, IClientJobCreator jobCreator)
        {
            this.filePath = filePath;
            this.jobCreator = jobCreator;
        }

        public IEnumerable<IClientJob> GetJobs()
        {
            lock (this.jobs)
                return this.jobs.ToArray();
        }

        public IClientJob[] GetJobs(string as_JobName)
        {
            lock (this.jobs)
                return this.jobs.Where(j => string.Equals(j.Name, as_JobName, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public void LoadJobs()
        {
            if (this.filePath == null || !File.Exists(this.filePath))
                return;
            foreach (var stored in JsonSerializer.Deserialize<Stored[]>(File.ReadAllText(this.filePath)))
            {
                if (!(this.jobCreator.Create(stored.Name) is IPersistentClientJob job))
                    continue;
                job.JobIdx = stored.JobIdx;
                job.Arguments = stored.Arguments;
                if (this.TryAddJob(job))
                    job.AfterLoad(stored.State, stored.Progress);
            }
        }

        public void SaveJobs()
        {
            if (this.filePath == null)
                return;
            var stored = this.GetJobs().OfType<IPersistentClientJob>()
                .Select(j => new Stored { Name = j.Name, JobIdx = j.JobIdx, Arguments = new Dictionary<string, string>(j.Arguments), State = j.State, Progress = j.Progress })
                .ToArray();
            File.WriteAllText(this.filePath, JsonSerializer.Serialize(stored));
        }

        public bool TryAddJob(IClientJob ak_Job)
        {
            lock (this.jobs)
            {
                if (this.jobs.Any(j => j.JobIdx == ak_Job.JobIdx))
                    return false;
                this.jobs.Add(ak_Job);
                return true;
            }
        }

        public bool TryGetJob(string as_JobIdx, out IClientJob ak_Job)
        {
            lock (this.jobs)
                ak_Job = this.jobs.FirstOrDefault(j => j.JobIdx == as_JobIdx);
            return ak_Job != null;
        }

        public bool TryRemoveJob(IClientJob ak_Job)
        {
            lock (this.jobs)
                return this.jobs.Remove(ak_Job);
        }

        public bool TryRemoveJob(string as_JobIdx)
        {
            return this.TryGetJob(as_JobIdx, out var job) && this.TryRemoveJob(job);
        }
    }
}
