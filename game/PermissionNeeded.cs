/*
 * A popup that stores itself in the static instance on Awake; confirming calls the song list's
 * PrepareShowFileSelector with 0, when a song list instance exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PermissionNeeded : PopupUI
{
    public static PermissionNeeded instance;
    public PermissionNeeded() { }

    void Awake()
    {
        instance = this;
    }
    public void Confirm()
    {
        if (SongList.instance != null)
            SongList.instance.PrepareShowFileSelector(0f);
    }
}
