namespace Beltezo.BLL.Common.Utility
{
    /// <summary>FOLLOWUP_STATUS of a follow-up record.</summary>
    public enum FollowupStatus
    {
        /// <summary>Created and open for editing.</summary>
        EditOverdue = 1
    }

    /// <summary>FOLLOWUP_WAY: how the follow-up is made (1 clinic, 2 home, 3 telephone).</summary>
    public enum FollowupWay
    {
        Tel = 3
    }

    /// <summary>FOLLOWUP_CLASS: the chronic disease followed up (FOLLOWUP_CLASS_DICT).</summary>
    public enum FollowupClass
    {
        HighBloodPressure = 1,
        Diabetes = 2
    }
}
