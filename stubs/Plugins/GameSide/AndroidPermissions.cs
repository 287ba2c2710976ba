// Stand-in for the Android runtime-permissions plug-in (global namespace): answers from a host/test-set
// list of granted permissions; a request answers on the next frame as it is told (grant, or deny with or
// without "never ask again"). It names the game's own PermissionResult, so it is compiled into the game
// assembly (Game.csproj includes this file; Plugins.csproj leaves the GameSide folder out).
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidPermissionCallback
{
    internal readonly Action<PermissionResult[]> onResult;
    public AndroidPermissionCallback(Action<PermissionResult[]> onResult) { this.onResult = onResult; }
}

public static class AndroidPermissionsManager
{
    // Host/test-settable: permissions already granted, and what a request answers.
    public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
    public static bool GrantOnRequest = true, NeverAskAgainOnDeny;
    // Test-facing records.
    public static int RequestCount, AppSettingsOpened;
    public static string[] LastRequested;

    public static bool IsPermissionGranted(string permissionName) => permissionName != null && GrantedPermissions.Contains(permissionName);
    public static void OpenAppSetting() => AppSettingsOpened++;

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        var names = LastRequested = (string[])(permissionNames ?? new string[0]).Clone();
        RequestCount++;
        bool grant = GrantOnRequest, never = NeverAskAgainOnDeny;
        PlayerLoop.Post(() =>
        {
            var results = new PermissionResult[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                bool granted = grant || GrantedPermissions.Contains(names[i]);
                if (granted) GrantedPermissions.Add(names[i]);
                results[i] = new PermissionResult { permissionName = names[i], permissionGranted = granted, neverAskAgain = !granted && never };
            }
            callback?.onResult?.Invoke(results);
        });
    }
}
