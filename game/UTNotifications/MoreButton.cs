/*
 * Toggles a popup menu from a button. The first click instantiates PopupPrefab under the parent
 * canvas and adds one entry per MenuItems element through Popup.AddItem, and the next click
 * destroys it. The popup field is the only toggle state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UTNotifications
{
    [ RequireComponent( typeof( Button ) ) ]
    public class MoreButton : MonoBehaviour
    {
        public struct PopupMenuItem
        {
            public readonly string label;
            public readonly UnityAction action;

            public PopupMenuItem( string label, UnityAction action )
            {
                this.label = label;
                this.action = action;
            }
        }

        public GameObject PopupPrefab;
        /// <summary>
        /// This struct is not marked serializable and holds a UnityAction, so Unity's inspector
        /// does not fill it. It must be assigned from code, for example through the object
        /// FindInstance returns, before the first click.
        /// </summary>
        public PopupMenuItem[] MenuItems;

        private GameObject popup;

        public static MoreButton FindInstance()
        {
            // Returns the first active MoreButton found in the loaded scenes, or null when there
            // is none.
            return FindObjectOfType<MoreButton>();
        }

        private void Start()
        {
            Button button = GetComponent<Button>();
            button.onClick.AddListener( OnClick );
        }

        private void OnClick()
        {
            if ( popup != null )
            {
                Destroy( popup );
                popup = null;
            }
            else
            {
                // Passing false keeps the prefab's local layout rather than its world position
                // under the canvas.
                popup = Instantiate( PopupPrefab, GetComponentInParent<Canvas>().transform, false );
                Popup p = popup.GetComponent<Popup>();
                foreach ( PopupMenuItem item in MenuItems )
                {
                    p.AddItem( item.label, item.action );
                }
            }
        }
    }
}
