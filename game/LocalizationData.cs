/*
 * A serializable container for the list of key and value translation entries.
 */
using System;
using UnityEngine;


[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}
