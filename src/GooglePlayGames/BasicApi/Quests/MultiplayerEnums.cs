namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Current state of a quest.
    /// </summary>
    public enum QuestState
    {
        /// <summary>
        /// Numbering starts at 1, so a default QuestState (0) names no state.
        /// </summary>
        Upcoming = 0x1,

        Open = 0x2,

        Accepted = 0x3,

        Completed = 0x4,

        Expired = 0x5,

        Failed = 0x6
    }

    /// <summary>
    /// Current state of a milestone for a quest.
    /// </summary>
    public enum MilestoneState
    {
        /// <summary>
        /// Also starts at 1; zero is no valid milestone state.
        /// </summary>
        NotStarted = 0x1,

        NotCompleted = 0x2,

        CompletedNotClaimed = 0x3,

        Claimed = 0x4
    }

    /// <summary>
    /// Status code for accepting a quest.
    /// </summary>
    public enum QuestAcceptStatus
    {
        /// <summary>
        /// Success is 0, so an unset status reads as success.
        /// </summary>
        Success = 0,

        BadInput = 1,

        InternalError = 2,

        NotAuthorized = 3,

        Timeout = 4,

        QuestNoLongerAvailable = 5,
        QuestNotStarted = 6
    }

    /// <summary>
    /// Status code for claiming a milestone.
    /// </summary>
    public enum QuestClaimMilestoneStatus
    {
        Success = 0,

        BadInput = 1,

        InternalError = 2,

        NotAuthorized = 3,

        Timeout = 4,

        MilestoneAlreadyClaimed = 5,

        MilestoneClaimFailed = 6
    }
}
