/*
 * Source kinds an ObjectType imports from; ObjectType defaults to Odbc.
 */
namespace brarenia.ObjectSync
{
    public enum ImportType
    {
        Odbc = 1,
        Diamant = 2,
        Exchange = 3
    }
}
