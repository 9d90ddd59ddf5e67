/// <summary>
/// Color bomb state reached through TransformOut; it takes over the given view, gem and token clip
/// unchanged.
/// </summary>
public class SecondaryColorBombGemViewState : ColorBombGemViewState
{
    public void TransformInFromColorBomb(GemView view, GemData gem, MovieClip mc)
    {
        this.view = view;
        this.gem = gem;
        this.mc = mc;

        SwitchColorBombToSecondaryColorBomb();
    }

    private void SwitchColorBombToSecondaryColorBomb()
    {
    }
}
