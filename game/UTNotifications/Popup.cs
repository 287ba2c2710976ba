/*
 * Builds popup menu entries at runtime. Each AddItem clones ItemPrefab under this object, sets the
 * clone's first child Text to the label and adds the action to its first child Button's click
 * event. Entries only accumulate.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UTNotifications
{
    public class Popup : MonoBehaviour
    {
        public GameObject ItemPrefab;

        public void AddItem( string label, UnityAction action )
        {
            GameObject item = Instantiate( ItemPrefab, transform, false );
            Text text = item.GetComponentInChildren<Text>();
            text.text = label;
            Button button = item.GetComponentInChildren<Button>();
            button.onClick.AddListener( action );
        }
    }
}
