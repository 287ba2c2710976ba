using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The device file browser for importing the player's own mp3 files: folders first, then the mp3
/// files of the current folder.
/// </summary>
public class FileSelector : PopupUI
{
    public static FileSelector instance;
    /// <summary>
    /// Row template carrying a FileSelectorItem; each row is a copy placed under its parent.
    /// </summary>
    public GameObject item;
    public RectTransform container;
    public Text folderText;
    private string currentFolder;
    private List<GameObject> rows = new List<GameObject>();

    void Start()
    {
        instance = this;
        SetCurrentFolder(Util.GetAndroidExternalStoragePath());
        BuildList();
    }

    public void SetCurrentFolder(string folder)
    {
        currentFolder = folder;
    }

    public void BuildList()
    {
        foreach (GameObject row in rows)
        {
            Destroy(row);
        }
        rows.Clear();
        folderText.text = currentFolder;

        string parent = Util.GetParentFolder(currentFolder);
        if (parent != null && Util.CanReadDirectory(parent))
        {
            AddRow("..", parent, FileSelectorItem.ITEM_TYPE.FOLDER);
        }
        if (!Util.CanReadDirectory(currentFolder))
        {
            return;
        }
        List<string> folders = new List<string>(Directory.GetDirectories(currentFolder));
        folders.Sort();
        foreach (string folder in folders)
        {
            if (!Path.GetFileName(folder).StartsWith(".") && Util.CanReadDirectory(folder))
            {
                AddRow(Path.GetFileName(folder), folder, FileSelectorItem.ITEM_TYPE.FOLDER);
            }
        }
        List<string> files = new List<string>(Directory.GetFiles(currentFolder));
        files.Sort();
        foreach (string file in files)
        {
            if (Path.GetExtension(file).ToLower() == ".mp3")
            {
                AddRow(Util.FileNameToTitle(Path.GetFileName(file)), file, FileSelectorItem.ITEM_TYPE.FILE);
            }
        }
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rows.Count * SongList.itemHeight);
    }

    void AddRow(string name, string path, FileSelectorItem.ITEM_TYPE type)
    {
        GameObject row = Instantiate(item);
        row.transform.SetParent(item.transform.parent, false);
        row.SetActive(true);
        row.GetComponent<FileSelectorItem>().SetValues(name, path, type);
        row.GetComponent<RectTransform>().anchoredPosition = Vector2.down * (rows.Count * SongList.itemHeight);
        rows.Add(row);
    }

    /// <summary>
    /// Adds the chosen file to the top of the imported songs, charging the upload price when the
    /// diamond button started the import.
    /// </summary>
    public void ImportConfirm(Item song)
    {
        if (!RemoteFilesData.instance.IsLocalSong(song.path))
        {
            if (SongList.instance.buttonType == 3)
            {
                TopBar.instance.UpdateDiamond(-RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song), Income_Type.NONE);
            }
            RemoteFilesData.instance.AddSongLocal(song);
            SongList.instance.BuidListNew();
        }
        Close();
    }

    public new void Close()
    {
        instance = null;
        destroyOnClose = true;
        base.Close();
    }
}
