/*
 * Keeps a button's label colour in step with its interactable state. The label is greyed with
 * DisabledColor while the button is not interactable and gets its colour from Start back
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UTNotifications
{
    [ RequireComponent( typeof( Button ) ) ]
    public class ButtonHelper : MonoBehaviour
    {
        private Button button;
        private Text text;
        private Color initialColor;
        public Color DisabledColor = new Color( 0.462f, 0.482f, 0.494f );
        /// <summary>
        /// Starting at true means a button that is already interactable needs no change, while one
        /// that starts disabled is greyed on the first Update.
        /// </summary>
        private bool lastInteractable = true;

        private void Start()
        {
            button = GetComponent<Button>();
            text = transform.GetComponentInChildren<Text>();
            // The colour is captured only once, so a colour set on the text later is lost the next
            // time the button toggles.
            initialColor = text.color;
        }

        private void Update()
        {
            if ( lastInteractable != button.interactable )
            {
                lastInteractable = button.interactable;
                text.color = lastInteractable ? initialColor : DisabledColor;
            }
        }
    }
}
