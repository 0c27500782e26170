/*
 * Numbers the main-area sections 0 through 10 without gaps, with login first and audit trail last.
 */
namespace Torratra.ViewModels
{
    /// <summary>
    /// The section indexes of ComplianceMainArea.ConfigureMainArea.
    /// </summary>
    public enum ViewIndexes
    {
        /// <summary>
        /// The values are explicit, so reordering the members keeps each section's number.
        /// </summary>
        LOGIN_VIEW = 0,
        SAMPLE_VIEW = 1,
        LIBRARY_MANAGER_VIEW = 2,
        LIBRARY_VIEWER_VIEW = 3,
        TRAINING_SET_MANAGER_VIEW = 4,
        TRAINING_SET_VIEWER_VIEW = 5,
        OP_MANAGER_VIEW = 6,
        OP_VIEWER_VIEW = 7,
        SERVICE_PORTAL_VIEW = 8,
        SYNC_SUMMARY_VIEW = 9,
        AUDIT_TRAIL_VIEW = 10
    }
}
