/*
 * Internal enum naming operation kinds; values count from zero in declaration order.
 */
namespace Nokia.SpamFilter.UI.Views
{
   internal enum OperType
    {
        AddToBlackList,
        AllreadyInBlacklist,
        AllreadyInAllowlist,
        EnablePrivateBlock,
        AllreadyEnabledPrivateBlock,
        BlacklistOverflow
   }
}
