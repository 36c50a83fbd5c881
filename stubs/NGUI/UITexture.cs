// Stand-in for NGUI's UITexture (the library is not available): a widget showing a whole texture.
// Nothing is drawn; the texture is kept.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }
}
