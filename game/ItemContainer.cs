/*
 * Converts the saved song dictionary to and from JSON with Unity's JsonUtility, using this
 * struct's songs list and segment string as the serialized shape; decoding also passes a stored
 * segment on to the ad segments.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

public struct ItemContainer
{
    public List<Item> songs;
    public string segment;
    public ItemContainer(List<Item> _dataList, string segment = null)
    {
        this.segment = segment;
        this.songs = _dataList;
    }

    public static string JsonEncode(Dictionary<string, Item> songList)
    {
        List<Item> items = new List<Item>();
        foreach (var item in songList.Values)
        {
            items.Add(item);
        }
        ItemContainer itemContainer = new ItemContainer(items);
        return JsonUtility.ToJson(itemContainer);
    }

    public static Dictionary<string, Item> JsonDecode(string json)
    {
        Dictionary<string, Item> songList = new Dictionary<string, Item>();
        ItemContainer container = JsonUtility.FromJson<ItemContainer>(json);
        // If songs is null, the result is empty and the segment is ignored.
        if (container.songs != null)
        {
            foreach (var item in container.songs)
            {
                // Entries are keyed by each item's path, so two items with the same path make
                // Dictionary.Add throw.
                songList.Add(item.path, item);
            }
            if (!string.IsNullOrEmpty(container.segment))
            {
                AdIronSource.segments.Add(container.segment);
            }
        }
        return songList;
    }
}
