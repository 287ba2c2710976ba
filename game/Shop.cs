/*
 * Shows the diamond shop: up to six package rows, stacked vertically by which ones are offered,
 * with store prices and titles filled in for packages 1 to 5. Buying reads the package's diamond
 * count into a static field before asking the purchaser to buy; the static CompletedPurchase later
 * grants it, so it works after the popup is gone. Package 1 is the no-ads offer and grants no
 * diamonds. isNeedMore marks a shop opened for a shortfall so the purchase is logged as such.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class Shop : PopupUI {
    public static Shop instance = null;
    public Text title;
    string [] originalPrice;
    static bool isNeedMore;
    static int amount = 0;

    void Start() {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.SHOP, true);
        UpdatePosition();
        AnalyticHelper.IAP_Impression();

        // Keeps each button's text from before the store price replaces it; PurchasePackage
        // reports it at index id - 1.
        originalPrice = new string[5];

        for (int i=1; i<=5; i++) {
            Text priceText = transform.Find("Window/Package" + i + "/Btn").GetChild(0).GetComponent<Text>();
            originalPrice[i-1] = priceText.text;

            Product product = InAppPurchaser.instance.GetProduct(i);
            if (product != null)
            {
                priceText.text = product.metadata.localizedPriceString;
                // The greedy pattern strips everything from the first "(" to the last ")"; e.g.
                // "Big Pack - Best Value (Diamond)" splits at "-" into title "Big Pack" and label
                // "Best Value".
                string productTitle = Regex.Replace(product.metadata.localizedTitle, @"\((.*)\)", string.Empty); //Remove (Diamond)
                string[] titleParts = productTitle.Split('-');
                if (titleParts.Length == 2)
                {
                    Transform tLabel = transform.Find("Window/Package" + i + "/Label");
                    if (tLabel != null)
                    {
                        tLabel.gameObject.SetActive(true);
                        tLabel.GetChild(0).GetComponent<Text>().text = titleParts[1].Trim();;
                    }
                    transform.Find("Window/Package" + i + "/Title").GetComponent<Text>().text = titleParts[0].Trim();
                }
                else
                {
                    transform.Find("Window/Package" + i + "/Title").GetComponent<Text>().text = productTitle;
                }
            }
        }
    }

    void UpdatePosition()
    {
        GameObject p0 = transform.Find("Window/Package0").gameObject;
        GameObject p1 = transform.Find("Window/Package1").gameObject;
        GameObject p2 = transform.Find("Window/Package2").gameObject;
        GameObject p3 = transform.Find("Window/Package3").gameObject;
        GameObject p4 = transform.Find("Window/Package4").gameObject;
        GameObject p5 = transform.Find("Window/Package5").gameObject;

        // Rows stack downward from Package0's y, one itemHeight apart, skipping hidden rows: with
        // y 0, height 100 and both shown, Package1 sits at -100 and Package5 at -500; with
        // Package0 hidden, Package1 takes y 0.
        float tY = p0.transform.localPosition.y;        
        if (RemoteCfg.GetBool(RemoteCfg.Key.VideoDiamondAtHome_Enable))
        {
            p0.SetActive(false);
        }
        else
        {
            tY = tY - SongList.itemHeight;
        }

        if (Configuration.instance.isNoAds)
        {
            p1.SetActive(false);
        }
        else
        {
            p1.transform.localPosition = Vector3.up * tY;
            tY = tY - SongList.itemHeight;
        }

        p2.transform.localPosition = Vector3.up * tY;
        tY = tY - SongList.itemHeight;

        p3.transform.localPosition = Vector3.up * tY;
        tY = tY - SongList.itemHeight;

        p4.transform.localPosition = Vector3.up * tY;
        tY = tY - SongList.itemHeight;

        p5.transform.localPosition = Vector3.up * tY;
    }

    public void SetNeedMore(int moreDiamond)
    {
        title.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_DIAMONDS").Replace("{0}", moreDiamond.ToString());
        isNeedMore = true;
    }

    public bool IsNeedMore()
    {
        return isNeedMore;
    }

    public void PurchasePackage(int id) {
        if (id != 1)
        {
            // Package text like "+500" becomes 500; the value stays in the static field until the
            // purchase completes.
            amount = int.Parse(instance.transform.Find("Window/Package"+id+"/Text").GetComponent<Text>().text.Replace("+", string.Empty));
        }

        SoundManager.instance.PlayGameButton();
        InAppPurchaser.instance.BuyProduct(id);

        string tTitle = transform.Find("Window/Package" + id + "/Title").GetComponent<Text>().text;
        AnalyticHelper.IAP_Click(InAppPurchaser.instance.GetProductID(id), tTitle, originalPrice[id-1]);

    }

    public static void CompletedPurchase(int id)
    {
        if (isNeedMore)
        {
            AnalyticHelper.NeedMore("popup_shop_purchase");
        }
        if (id == 1)
        {
            Configuration.instance.AddNoAds();
            if (instance != null)
            {
                // Repositions an open shop so the no-ads row hides and the rows below it move up.
                instance.UpdatePosition();
            }
        }
        else
        {
            TopBar.instance.UpdateDiamond(amount, Income_Type.IAP);
        }
        Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("PURCHASE_SUCCESS"), 0);
    }

    public void Close() {
        base.Close();
        if (UIController.ui != null && UIController.ui.continueui.gameObject.activeSelf)
        {
            // An open continue screen stops waiting for payment when the shop closes.
            UIController.ui.continueui.GetComponent<ContinueUI>().EndWaitPay();
        }
    }
}
