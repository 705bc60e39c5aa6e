/*
 * Builds Quartz job and trigger pairs of two kinds: one-shot triggers that fire a number of
 * seconds from now, and cron triggers. Each kind goes into its own fixed job group and trigger
 * group, so names need only be unique within that kind. An optional single key and value is copied
 * into the job's data map for the job to read at run time.
 */
using Quartz;
using System;

namespace ControlCenterSollelor.Jobs
{
    internal static class JobService
    {
        private const string TriggerGroupStartAt = "TriggerGroupStartAt";
        private const string JobGroupStartAt = "JobGroupStartAt";
        private const string TriggerGroupCronSchedule = "TriggerGroupCronSchedule";
        private const string JobGroupCronSchedule = "JobGroupCronSchedule";

        /// <summary>
        /// The seconds are added to local DateTime.Now when this method runs, not when the job is
        /// scheduled; with 30, the single firing comes 30 seconds after the build. With no schedule
        /// set, the trigger fires once.
        /// </summary>
        public static (IJobDetail jobDetail, ITrigger trigger) GetJobStartAt<TJobClass>(int seconds, string jobName, string triggerName, (string key, string value) jobData = default)
            where TJobClass : IJob
        {
            var jobDetail = JobBuilder.Create<TJobClass>().WithIdentity(jobName, JobGroupStartAt).Build();
            // The default tuple has both parts null, so no entry is added; a supplied pair becomes
            // the only entry.
            if (jobData.key != null || jobData.value != null)
            {
                jobDetail.JobDataMap.Add(jobData.key, jobData.value);
            }
            var trigger = TriggerBuilder.Create().WithIdentity(triggerName, TriggerGroupStartAt).StartAt(DateTime.Now.AddSeconds(seconds)).Build();

            return (jobDetail, trigger);
        }

        public static (IJobDetail jobDetail, ITrigger trigger) GetJobCronSchedule<TJobClass>(string cronSchedule, string jobName, string triggerName, (string key, string value) jobData = default)
            where TJobClass : IJob
        {
            var jobDetail = JobBuilder.Create<TJobClass>().WithIdentity(jobName, JobGroupCronSchedule).Build();
            if (jobData.key != null || jobData.value != null)
            {
                jobDetail.JobDataMap.Add(jobData.key, jobData.value);
            }
            // WithCronSchedule parses the expression here, so an invalid or empty cron string
            // throws during the build, before anything is scheduled.
            var trigger = TriggerBuilder.Create().WithIdentity(triggerName, TriggerGroupCronSchedule).WithCronSchedule(cronSchedule).Build();

            return (jobDetail, trigger);
        }
    }
}
