namespace GalriTia.Model
{
    /// <summary>
    /// One entry in the fixed table of job states that PublishJob uses to drive progress and the
    /// end-of-job rules.
    /// </summary>
    public class JobStatus
    {
        //
        // Summary:
        //     A user facing job status.
        public string Name { get; set; }
        //
        // Summary:
        //     The percentage complete for the job status.
        public int ProgressPct { get; set; }
        //
        // Summary:
        //     True if the status is a remote status (Server takes control until the job is
        //     Published/Canceled/Error).
        public bool RemoteState { get; set; }
        //
        // Summary:
        //     True if the status is an ending state (no more changes to the job's status).
        public bool EndState { get; set; }
    }
}
