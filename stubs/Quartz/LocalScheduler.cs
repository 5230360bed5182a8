/*
 * Stand-in for a Quartz 1.x scheduler (not served). It keeps the stored jobs and runs a triggered
 * one once, now, on a background thread, with the job's data map and the trigger's laid over it;
 * an exception the job throws is logged, as a scheduler does, and does not end the process.
 * There are no cron or repeating triggers: nothing here calls them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace Quartz
{
    public class LocalScheduler : IScheduler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocalScheduler));

        private readonly ConcurrentDictionary<string, JobDetail> jobs = new ConcurrentDictionary<string, JobDetail>();

        public void AddJob(JobDetail jobDetail)
        {
            jobs[Key(jobDetail.Name, jobDetail.Group)] = jobDetail;
        }

        public void TriggerJobWithVolatileTrigger(string jobName, string groupName)
        {
            TriggerJobWithVolatileTrigger(jobName, groupName, null);
        }

        public void TriggerJobWithVolatileTrigger(string jobName, string groupName, JobDataMap data)
        {
            JobDetail jobDetail;
            if (!jobs.TryGetValue(Key(jobName, groupName), out jobDetail))
            {
                throw new InvalidOperationException("Job " + Key(jobName, groupName) + " is not stored");
            }
            var merged = new JobDataMap();
            foreach (var pair in jobDetail.JobDataMap)
            {
                merged[pair.Key] = pair.Value;
            }
            if (data != null)
            {
                foreach (var pair in data)
                {
                    merged[pair.Key] = pair.Value;
                }
            }
            var job = (IJob)Activator.CreateInstance(jobDetail.JobType);
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    job.Execute(new JobExecutionContext(merged));
                }
                catch (Exception e)
                {
                    Log.Error("Job " + Key(jobName, groupName) + " threw an exception", e);
                }
            });
        }

        private static string Key(string name, string group)
        {
            return group + "." + name;
        }
    }
}
