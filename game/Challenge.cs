/*
 * Popup that describes the new challenge: it fills {0} in the localized text with the
 * remote-config unlock value and sets normal downward gravity on open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Challenge : PopupUI
{
    public Text desc;

    public static Challenge instance;

    private void Awake()
    {
        instance = this;
        Physics.gravity = new Vector3(0f, -9.8f, 0f);
    }

    private void Start()
    {
        desc.text = LocalizationManager.instance.GetLocalizedValue("NEW_CHALLENGE_DESC").Replace("{0}", RemoteCfg.GetInt(RemoteCfg.Key.Unlock_NewChallenge).ToString());
    }
}
