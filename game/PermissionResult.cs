/*
 * Holds one permission's name, whether it was granted and its never-ask-again flag, and formats
 * all three as one line.
 */
using UnityEngine;

public class PermissionResult
{
    public string permissionName;
    public bool permissionGranted;
    public bool neverAskAgain;

    public PermissionResult() { }

    public override string ToString()
    {
        return string.Format("{0} - Granted: {1} - Never Ask Again: {2}", permissionName, permissionGranted, neverAskAgain);
    }
}
