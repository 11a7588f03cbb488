using System.Collections;
using System.Windows.Forms;

namespace GBPVR.Public
{
    /// <summary>
    /// Maps the keys the user has assigned to library commands ("LIBRARY_PAGE_UP", "LIBRARY_PAGE_DOWN").
    /// </summary>
    public class KeyCommandHelper
    {
        private Hashtable keyMappings;

        // keyMappings: Keys (with modifiers) to command name
        public KeyCommandHelper(Hashtable keyMappings)
        {
            this.keyMappings = keyMappings;
        }

        public string KeyMapping(KeyEventArgs e)
        {
            return (string)keyMappings[e.KeyData];
        }
    }
}
