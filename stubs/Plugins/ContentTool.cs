// Stand-in for the Evvezo content tool (a content server listing songs): the list comes from a JSON file
// named by the GAME_CONTENT_TOOL environment variable (an array of song objects); without it the load fails.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Evvezo.ContentTool;

public enum AmaContentSortingType { NONE, DECREASING_BY_DATE }
public enum AmaContentResultCode { SUCCESS, INVALID_KEY, LOAD_FAILED }

public class AmaInfoWithContent
{
    public string songName, singer, urlSong, urlContent, lastUpdated;
}

public class AmaInfoWithContentResult
{
    public AmaContentResultCode resultCode;
    public List<AmaInfoWithContent> linkData = new List<AmaInfoWithContent>();
    public string info;
}

public static class AmaContentTool
{
    static string key;
    static AmaContentSortingType sorting;

    public static void InitKey(string contentKey) => key = contentKey;
    public static void InitSortingType(AmaContentSortingType type) => sorting = type;

    // Answers on the next frame.
    public static void LoadDataWithContentFiles(Action<AmaInfoWithContentResult> callback)
    {
        var result = new AmaInfoWithContentResult { resultCode = AmaContentResultCode.SUCCESS, info = "OK" };
        try
        {
            if (string.IsNullOrEmpty(key)) throw new InvalidOperationException("InitKey was not called");
            string path = Environment.GetEnvironmentVariable("GAME_CONTENT_TOOL");
            if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("GAME_CONTENT_TOOL is not set");
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Array) throw new FormatException("the song list must be a JSON array");
                foreach (var e in doc.RootElement.EnumerateArray())
                    result.linkData.Add(new AmaInfoWithContent
                    {
                        songName = Field(e, "songName"), singer = Field(e, "singer"), urlSong = Field(e, "urlSong"),
                        urlContent = Field(e, "urlContent"), lastUpdated = Field(e, "lastUpdated"),
                    });
            }
            // Newest first (a stable sort); undated entries count as the oldest.
            if (sorting == AmaContentSortingType.DECREASING_BY_DATE)
                result.linkData = result.linkData.OrderByDescending(s => DateTime.TryParse(s.lastUpdated, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime d) ? d : DateTime.MinValue).ToList();
        }
        catch (Exception e)
        {
            result = new AmaInfoWithContentResult { resultCode = string.IsNullOrEmpty(key) ? AmaContentResultCode.INVALID_KEY : AmaContentResultCode.LOAD_FAILED, info = e.Message };
        }
        if (callback != null) PlayerLoop.Post(() => callback(result));
    }

    static string Field(JsonElement e, string name)
    {
        if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out JsonElement v) || v.ValueKind == JsonValueKind.Null) return "";
        return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
    }
}
