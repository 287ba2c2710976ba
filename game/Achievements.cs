/*
 * Builds a scrolling achievements list from a template row placed below three social buttons.
 * Awake makes one clone per achievement and stacks the buttons and template one row height apart;
 * OnEnable sorts the shared list, fills and positions each clone, then sizes the container.
 */
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour
{
    public GameObject item;
    public RectTransform container;
    public static Achievements instance;

    private List<GameObject> items = new List<GameObject>();

    /// <summary>
    /// Template's y after Awake moves it; every row is placed downward from this value.
    /// </summary>
    private float startY;

    void Awake()
    {
        instance = this;

        Util.UpdateBannerContent(transform);

        // Clones are made once here, counted from the list at this moment, and reused on every
        // enable.
        for (int i = 0; i < CoreData.instance.achievementList.Count; i++)
        {
            GameObject newItem = Instantiate(item);
            items.Add(newItem);
        }

        GameObject fbLogin = item.transform.parent.Find("FBLogin").gameObject;
        GameObject fbShare = item.transform.parent.Find("FBShare").gameObject;
        GameObject tShare = item.transform.parent.Find("TwitterShare").gameObject;

        // Share button sits one row below login, Twitter two rows, the template three.
        fbShare.transform.localPosition = fbLogin.transform.localPosition + (Vector3.down * SongList.itemHeight);
        tShare.transform.localPosition = fbLogin.transform.localPosition + (Vector3.down * SongList.itemHeight * 2.0f);
        item.transform.localPosition = fbLogin.transform.localPosition + (Vector3.down * SongList.itemHeight * 3.0f);
        startY = item.transform.localPosition.y;
    }

    void OnEnable()
    {
        float posY = 0;
        // Sorts the shared list in place by status, then by type on ties.
        CoreData.instance.achievementList.Sort(delegate (AchievementObj x, AchievementObj y)
        {
            int c = x.status.CompareTo(y.status);
            if (c == 0)
            {
                c = x.type.CompareTo(y.type);
            }
            return c;
        });
        for (int i = 0; i < CoreData.instance.achievementList.Count; i++)
        {
            items[i].GetComponent<AchievementItem>().SetValues(CoreData.instance.achievementList[i]);
            items[i].SetActive(true);
            // Passing false keeps the clone's local values instead of its world position.
            items[i].transform.SetParent(item.transform.parent, false);
            // For example, the third row (i = 2) ends at startY - 2 * itemHeight.
            DelayUpdate(items[i], posY);
            posY += SongList.itemHeight;
        }
        // Height covers all rows plus a fixed margin.
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, posY + 500);
    }

    private void DelayUpdate(GameObject item, float y)
    {
        if (item != null)
        {
            RectTransform rt = item.GetComponent<RectTransform>();
            rt.anchoredPosition = Vector2.up * (startY - y);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
        SoundManager.instance.PlayGameButton();

        HomeManager.instance.ShowHome();
    }
}
