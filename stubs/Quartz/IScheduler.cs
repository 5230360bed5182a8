/* Stand-in for the Quartz 1.x scheduler API (not served): only the members this server calls. */
namespace Quartz
{
    public interface IScheduler
    {
        void AddJob(JobDetail jobDetail);

        void TriggerJobWithVolatileTrigger(string jobName, string groupName);

        void TriggerJobWithVolatileTrigger(string jobName, string groupName, JobDataMap data);
    }
}
