// Stand-in for NGUI's UISprite and UITexture: widgets that show a named atlas sprite or a texture.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName = "";
    public string spriteName { get => mSpriteName; set => mSpriteName = value ?? ""; }
    public override string DescribeForDump() => "sprite " + mSpriteName + (mColor.a < 1f ? $" alpha {mColor.a:0.##}" : "");
}

public class UITexture : UIWidget
{
    Texture mTexture;
    public override Texture mainTexture { get => mTexture; set => mTexture = value; }
    public override string DescribeForDump() => "texture " + (mTexture != null ? mTexture.name : "(none)") + (mColor.a < 1f ? $" alpha {mColor.a:0.##}" : "");
}
