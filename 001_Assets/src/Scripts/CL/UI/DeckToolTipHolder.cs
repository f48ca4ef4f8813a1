/*
 * Supplies tooltip text by looking up the stored deck name in the repository's DeckSounds; the
 * name must be set first.
 */
using UnityEngine;

namespace Scripts.CL.UI
{
    public class DeckToolTipHolder : ToolTipBase
    {
        private string deckName;
        protected override string CurrentToolTipText => TagRepository.Instance.DeckSounds[deckName];

        public void SetDeckNameToToolTip(string deckName)
        {
            this.deckName = deckName;
        }
    
    }
}
