/*
 * A configured field: its name, display label and "{0}" format string.
 */
namespace brarenia.ObjectSync
{
    public class Field
    {
        public string Fieldname { get; set; }
        public string Display { get; set; }
        public string Format { get; set; } = "{0}";
    }
}
