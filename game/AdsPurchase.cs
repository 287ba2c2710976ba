/*
 * Popup that reports its location to analytics on wake and, when its button is pressed, plays a
 * click and starts a purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsPurchase : PopupUI
{
    public static AdsPurchase instance;

    void Awake()
    {
        // Each newly awakened popup replaces the static reference.
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.ADS_PURCHASE, true);
    }

    public void PurchaseButton()
    {
        SoundManager.instance.PlayGameButton();
        InAppPurchaser.instance.BuyProduct(1);
    }
}
