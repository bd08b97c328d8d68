/*
 * Numeric sort weights for provider cards, from Global at 1 to DuoMFA at 1020.
 */
namespace AuthServer.Providers
{
    public enum CardSortOrderEnum
    {
        Global = 1,
        Windows = 20,
        EntraID_CIAM = 35,
        EntraID = 40,
        EntraID_Govt = 45,
        DuoIdentity = 60,
        DuoMFA = 1020,

    }
}
