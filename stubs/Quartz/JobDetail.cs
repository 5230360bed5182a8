/* Stand-in for the Quartz 1.x scheduler API (not served): only the members this server calls. */
using System;

namespace Quartz
{
    public class JobDetail
    {
        public JobDetail(string name, string group, Type jobType)
        {
            Name = name;
            Group = group;
            JobType = jobType;
            JobDataMap = new JobDataMap();
        }

        public string Name { get; private set; }

        public string Group { get; private set; }

        public Type JobType { get; private set; }

        public JobDataMap JobDataMap { get; private set; }
    }
}
