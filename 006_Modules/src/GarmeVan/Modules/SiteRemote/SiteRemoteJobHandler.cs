using DryIoc;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.SiteRemote.Jobs;
using GarmeVan.SiteRemote;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Modules.SiteRemote
{
  public class SiteRemoteJobHandler : IDisposable
  {
    private readonly Container container;
    private readonly JobService client;
    private static readonly TimeSpan DefaultJobPollTime = TimeSpan.FromSeconds(30);
    private readonly ILogger logger;
    private readonly List<SiteRemoteJobBase> jobs = new List<SiteRemoteJobBase>();
    private readonly AutoResetEvent abortJobPortHandle = new AutoResetEvent(false);
    private readonly AutoResetEvent refreshJobs = new AutoResetEvent(false);
    private readonly Thread jobHandlingThread;
    private TimeSpan currentJobPollTime = TimeSpan.FromMilliseconds(100);
    private List<GarmeVan.SiteRemote.Job> currentJobs = new List<GarmeVan.SiteRemote.Job>();

    /// <summary>
    /// Initializes the <see cref="SiteRemoteJobHandler"/> new.
    /// </summary>
    /// <param name="container">Container used to resolve the port resolver for the <see cref="JobService"/> client.</param>
    /// <param name="logger">The logger.</param>
    public SiteRemoteJobHandler(Container container, ILogger logger)
    {
      this.container = container;
      this.logger = logger;
      client = new JobService(container.Resolve<IRemoteClientPortResolver>());
      client.LogGenerated += (a) => logger.WriteLog(a);
      jobHandlingThread = new Thread(HandleJobs) {Name = "SiteRemoteJobHandler"};
      jobHandlingThread.Start();
    }

    public void Dispose()
    {
      abortJobPortHandle.Set();
      // Wait until main thread is terminated...
      if (!jobHandlingThread.Join(30000))
      {
        // ... but abort if exceed
        jobHandlingThread.Abort();
        foreach (SiteRemoteJobBase job in jobs)
        {
          job.Abort();
        }
        Thread.Sleep(200);
        erasePendingOrCompletedJobs(true);
      }
      jobs.Clear();
      client.Dispose();
    }

    private void onJobCompleted(SiteRemoteJobBase job)
    {
      lock (this)
      {
        job.Pending = false;
        refreshJobs.Set();
      }
    }

    private void erasePendingOrCompletedJobs(bool force)
    {
      lock (this)
      {
        for (int i = 0; i < jobs.Count;)
        {
          var siteRemoteJob = jobs[i];
          if (siteRemoteJob.Pending && !force)
          {
            i++;
            continue;
          }
          jobs.RemoveAt(i);
          if (siteRemoteJob.JobId != null)
          {
            int siteRemoteResult = siteRemoteJob.ErrorCode;
            if (siteRemoteResult == 0)
            {
              switch (siteRemoteJob.Result)
              {
                case (int)JobErrors.InvalidParameter:
                case (int)JobErrors.MissingParameter:
                  siteRemoteResult = unchecked((int)0x80070057);
                  break;
                case (int)JobErrors.NoError:
                  if (!siteRemoteJob.Pending)
                  {
                    break;
                  }
                  siteRemoteResult = unchecked((int)0x80004004);
                  break;
                default:
                  siteRemoteResult = unchecked((int)0x80004005);
                  break;
              }
            }
            if (siteRemoteResult != 0)
            {
              client.SendJobError(siteRemoteJob.JobId, siteRemoteResult, siteRemoteJob.ErrorMessage);
              logger.Warn(string.Format("Job: {0}.{1} returned error:{2}", siteRemoteJob.Name, siteRemoteJob.JobId, siteRemoteJob.ErrorMessage), null, LogType.H2SRV);
            } else {
              client.SendJobResult(siteRemoteJob.JobId, null);
              logger.Info(string.Format("Finished: {0}.{1}", siteRemoteJob.Name, siteRemoteJob.JobId), null, LogType.H2SRV);
            }
          }
        }
      }
    }

    private void HandleJobs()
    {
      bool bye = false;
      WaitHandle[] events = {abortJobPortHandle, refreshJobs};

      while (!bye)
      {
        try
        {
          int result = WaitHandle.WaitAny(events, currentJobPollTime);
          switch (result)
          {
            case 0:
              bye = true;
              break;
            case 1:
              refreshJobs.Reset();
              erasePendingOrCompletedJobs(false);
              break;
            default:
              lock (this)
              {
                if (!UpdateJobList())
                {
                  continue;
                }
                ExecuteJob();
              }
              break;
          }
        }
        catch (Exception e)
        {
          logger.Error(
              "Exception:" + e.Message + "\n" + e.StackTrace,
              null, LogType.H2SRV);
          currentJobPollTime = TimeSpan.FromSeconds(30);
        }
      }
      foreach (SiteRemoteJobBase job in jobs)
      {
        job.Abort();
      }
      Thread.Sleep(200);
      erasePendingOrCompletedJobs(true);
      jobs.Clear();
    }

    private bool UpdateJobList()
    {
      if (currentJobs.Count == 0)
      {
        currentJobs = client.PollGarmeVanJob().ToList();
        if (currentJobs.Count == 0)
        {
          return true; // no job at the moment and nothing to do
        }
      }
      else
      {
        // there are still jobs left to execute
        return true;
      }

      var nextJob = currentJobs.FirstOrDefault(a => a.Method.StartsWith("DEFERRED_"));

      // if there is a deferred job, check when it is due
      if (nextJob != null)
      {
        currentJobs.Clear();
        var runtime = DateTime.UtcNow.TimeOfDay.TotalSeconds;
        if (nextJob.Params.TryGetValue("_RUNTIME_", out string timeS))
        {
          if (!double.TryParse(timeS, NumberStyles.Any, CultureInfo.InvariantCulture, out runtime))
          {
            runtime = DateTime.UtcNow.TimeOfDay.TotalSeconds;
          }
        }
        runtime -= DateTime.UtcNow.TimeOfDay.TotalSeconds;
        if (runtime > 0)
        {
          if ((int)runtime == int.MaxValue || (int)runtime == int.MinValue)// deal with overflow property assignments
            runtime = 0;
          nextJob.Method = "KIOSK_SCRIPT";
          //insert job at the first position
          currentJobs.Insert(0, nextJob);
          currentJobPollTime = TimeSpan.FromSeconds(Math.Min(int.MaxValue - 1, Math.Max(0, runtime - 10)));
          logger.Info(string.Format("There is a deferred job in {0:0}s. Waiting {1:f} Seconds",
            (int)runtime, (int)currentJobPollTime.TotalSeconds), null, LogType.H2SRV);
          if (currentJobPollTime.TotalMilliseconds > 0)
          {
            return false;
          }
        }
      }
      // otherwise drop the jobs that are already being handled
      else if (jobs.Count != 0)
      {

        for (int i = 0; i < jobs.Count; ++i)
        {
          var job = jobs[i];

          for (int j = 0; j < currentJobs.Count; j++)
          {
            if (currentJobs[j].Id == job.JobId)
            {
              currentJobs.RemoveAt(j);
              break;
            }
          }
        }
      }
      return true;
    }

    private void ExecuteJob()
    {
      if (currentJobs.Count == 0)
      {
        currentJobPollTime = DefaultJobPollTime; // we don't have jobs at the moment. Set the idle-timeout to Default
        return;
      }
      currentJobPollTime = TimeSpan.FromMilliseconds(1); // we currently have a job which must be processed
      SiteRemoteJobBase job = null;
      GarmeVan.SiteRemote.Job request;
      bool jobFound = false;
      Dictionary<string, string> args = null;
      while ((currentJobs.Count != 0) && (!jobFound))
      {
        request = currentJobs[0];
        logger.Info("found job "+request.Id + " with method "+ request.Method, null, LogType.H2SRV);
        if (request.Method.StartsWith("KIOSK_"))
        {
          var method = request.Method.Substring(6);
          if (string.Compare(method, "SCRIPT", StringComparison.OrdinalIgnoreCase) == 0)
          {
            job = new GarmeVanScriptJob(container);
            job.SetAbortHandle(abortJobPortHandle);
          }
          else
          {
            job = new CustomJob(method, container);
          }
          job.JobCompleted += onJobCompleted;
          job.JobId = request.Id;
          job.Pending = true;
          // we found the current job
          args = request.Params ?? new Dictionary<string, string>();
          jobFound = true;
        }
        currentJobs.RemoveAt(0); //remove the current job
      }
      if (job != null)
      {
        jobs.Add(job);
        try
        {
          job.Execute(args);
        }
        catch (Exception e)
        {
          job.SetResult((int)JobErrors.Exception, unchecked((int)0x8000FFFF), "JOBERROR:" + e.Message + "\n" + e.StackTrace);
          logger.Error("Exception: job[" + job.Name + "] " + job.JobId + " " + e.Message + "\n" + e.StackTrace, null, LogType.H2SRV);
          onJobCompleted(job);
        }
      } else {
        currentJobPollTime = DefaultJobPollTime;
      }
    }


  }
}
