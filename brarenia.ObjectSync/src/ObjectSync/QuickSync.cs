/*
 * Quick sync settings: an on switch and an interval that defaults to 10.
 */
namespace brarenia.ObjectSync
{
    public class QuickSync
    {
        public bool QuickSyncActive { get; set; }
        public int QuickSyncInterval { get; set; } = 10;

    }
}
