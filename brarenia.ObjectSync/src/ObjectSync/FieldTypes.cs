/*
 * Value kinds that KeyField.GetFieldValue switches on to render key values.
 */
namespace brarenia.ObjectSync
{
    public enum FieldTypes
    {
        Nummeric = 1,
        String = 2,
        Guid = 3,
        Boolean = 4,
        Currency = 5
    }
}
