/*
 * Selects how an AccountingQueryRequest scopes its query; SINGLE_UNIT forces a fetch size of 1.
 */
namespace Valdero.Accounting
{
    public enum QueryMode
    {
        USER,
        APPLICATION,
        RESOURCE,
        SINGLE_UNIT,
        PERIOD
    }
}
