/*
 * One entry in a file browser. Clicking a file asks FileSelector to confirm importing it as an
 * open song, and clicking a folder moves into it and rebuilds the list. In debug builds, folders
 * show an Add button that clears the song list, scans the folder's tree for .mp3 files and
 * rebuilds it.
 */
using UnityEngine;
using UnityEngine.UI;

public class FileSelectorItem : MonoBehaviour
{
	public enum ITEM_TYPE
	{
		FILE,
		FOLDER
	}

	public Text title;
	
	private string path;
	private ITEM_TYPE type;
	
	public void SetValues(string name, string path, ITEM_TYPE type)
	{
		title.text = name;
		this.type = type;
		this.path = path;
		
		if (Configuration.instance.isDebug && type == ITEM_TYPE.FOLDER)
		{
			transform.Find("Add").gameObject.SetActive(true);
		}
	}
	
	public void Item_Click()
	{
		SoundManager.instance.PlayGameButton();
		if (type == ITEM_TYPE.FILE)
		{
			FileSelector.instance.ImportConfirm(new Item(path, title.text, 120.0f, 0.0f, 0, SONGTYPE.OPEN.ToString(), 0));
		}
		else
		{
			FileSelector.instance.SetCurrentFolder(path);
			FileSelector.instance.BuildList();
		}
	}
	
	public void Folder_Add()
	{
		SongList.instance.ClearAllItems();
		ScanDirectories(path);
		SongList.instance.BuidListNew();
		FileSelector.instance.Close();
	}

	public void ScanDirectories(string dirPath) {
	 
		 System.IO.DirectoryInfo rootDirectory = new System.IO.DirectoryInfo(dirPath);
		 System.IO.FileInfo[] files = rootDirectory.GetFiles();
		 for (int i = 0; i < files.Length; i++)
		 {
			 string[] nameParts = files[i].Name.Split('.');
			 // The extension is the text after the last dot, compared in lower case so "Song.MP3"
			 // matches; a name without a dot is compared whole.
			 string extention = nameParts[nameParts.Length - 1];
			 if (extention.ToLower() == "mp3")
			 {
				 Item item = new Item(files[i].FullName, files[i].Name, 120.0f, 0.0f, 0, SONGTYPE.OPEN.ToString(), 0);
				 RemoteFilesData.instance.AddSongLocal(item);
			 }
			 
		 }
		 System.IO.DirectoryInfo[] directories = rootDirectory.GetDirectories();
		 for (int j = 0; j < directories.Length; j++)
		 {
			 // Each subfolder is scanned in turn, depth-first, after the current folder's files.
			 ScanDirectories(directories[j].FullName);
		 }
	 }
}
