/*
 * One serializable translation entry that pairs a key with its text.
 */
using System;

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
