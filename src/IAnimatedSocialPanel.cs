/// <summary>
/// A panel of the social friends window that the window switches on, off and animates.
/// </summary>
public interface IAnimatedSocialPanel
{
    void Animate();
    void TurnGameObjectOn();
    void TurnGameObjectOff();
}
