// Stand-in for the Android runtime-permissions plug-in (global namespace): a request is granted on the
// next frame, as a player who allows it. It names the game's own PermissionResult, so it is compiled into
// the game assembly (Game.csproj includes this file; Plugins.csproj leaves the GameSide folder out).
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
    static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
    // Test-facing: how many requests were made.
    public static int RequestCount;

    public static bool IsPermissionGranted(string permissionName) => permissionName != null && GrantedPermissions.Contains(permissionName);
    public static void OpenAppSetting() { }

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        var names = (string[])(permissionNames ?? new string[0]).Clone();
        RequestCount++;
        PlayerLoop.Post(() =>
        {
            var results = new PermissionResult[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                GrantedPermissions.Add(names[i]);
                results[i] = new PermissionResult { permissionName = names[i], permissionGranted = true };
            }
            callback?.onResult?.Invoke(results);
        });
    }
}
