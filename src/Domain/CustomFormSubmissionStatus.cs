namespace MelveVo.Plugin.Misc.CustomForms.Domain
{
    /// <summary>
    /// Represents the status of a custom form submission
    /// </summary>
    public enum CustomFormSubmissionStatus
    {
        /// <summary>
        /// New submission
        /// </summary>
        New = 10,

        /// <summary>
        /// Submission is in progress
        /// </summary>
        InProgress = 20,

        /// <summary>
        /// Submission is completed
        /// </summary>
        Completed = 30,

        /// <summary>
        /// Submission is cancelled
        /// </summary>
        Cancelled = 40
    }
}
