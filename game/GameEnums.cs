/// <summary>
/// A song's unlock and ownership state, stored by name in PlayerPrefs and in the song catalogue.
/// </summary>
public enum SONGTYPE
{
    OPEN,
    LOCK,
    PAY,
    PUSH,
    VIDEO,
    HIDE,
    FREE,
    OPEN_WITH_VIDEO,
    CLAIMED_VIDEO
}

/// <summary>
/// What a rewarded or interstitial ad is for.
/// </summary>
public enum VIDEOREWARD
{
    UNLOCKSONG,
    UNLOCKBALL,
    UNLOCKTHEME,
    CONTINUE,
    GETDIAMOND,
    X2DIAMOND,
    UPLOADSONG,
    SKIPABLE_ENDGAME,
    LUCKY_SPIN,
    CHALLENGE
}

public enum FREEVIDEO_TYPE
{
    BALL,
    SONG,
    THEME,
    HOURLY
}

/// <summary>
/// Tile layout: GRID2 and GRID3 are the new-challenge lane modes.
/// </summary>
public enum GAME_PLAY
{
    NORMAL,
    GRID2,
    GRID3
}

/// <summary>
/// Names of the tile prefabs under Resources/Platform/.
/// </summary>
public enum PLATFORM_TYPE
{
    Platform,
    Platform7,
    PlatformNew
}

/// <summary>
/// Popup animation: the default and AUTO slide the window, FADE only fades the background; AUTO
/// also closes itself.
/// </summary>
public enum PopUpAnimate
{
    SLIDE,
    AUTO,
    FADE
}

/// <summary>
/// Store package index, as InAppPurchaser.GetProductID reads it.
/// </summary>
public enum SHOPITEM
{
    PACKAGE = 6,
    SONG = 7
}

public enum BALLTYPE
{
    FREE
}
