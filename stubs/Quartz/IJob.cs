/* Stand-in for the Quartz 1.x scheduler API (not served): only the members this server calls. */
namespace Quartz
{
    public interface IJob
    {
        void Execute(JobExecutionContext context);
    }
}
