using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One visual theme of the track: background, tile and road colours and sprites, particle texture.
/// </summary>
[System.Serializable]
public class SkinSet
{
    public Image bg;
    public Color blockColor;
    public Color roadColor;
    public Sprite blockSprite;
    public Sprite knob;
    public Sprite shadowSprite;
    public Texture psTexture;
    public Texture road;
}
