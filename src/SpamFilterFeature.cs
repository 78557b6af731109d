namespace Nokia.SpamFilter.UI
{
    /// <summary>
    /// Features that SpamFilterFeatureManager switches on or off for the phone the app runs on.
    /// </summary>
    public enum SpamFilterFeature
    {
        AllowedList,
        AppPinToStart,
        AutoKeywordSmsUpdate,
        BlockedCallByNumberProfile,
        BlockedListPinToStart,
        BlockedListViewTile,
        CallerLocation,
        Dependency,
        KeywordsFilter,
        LiveTile,
        ManualUpdateByKeyword,
        OmaPushMessage,
        PrivateFilter,
        SecondaryTile,
        ThreadView,
        WhitelistFilter
    }
}
