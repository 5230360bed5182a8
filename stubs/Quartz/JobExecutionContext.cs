/* Stand-in for the Quartz 1.x scheduler API (not served): only the members this server calls. */
namespace Quartz
{
    public class JobExecutionContext
    {
        public JobExecutionContext(JobDataMap mergedJobDataMap)
        {
            MergedJobDataMap = mergedJobDataMap;
        }

        /// <summary>The job's own data map with the trigger's data map laid over it.</summary>
        public JobDataMap MergedJobDataMap { get; private set; }
    }
}
