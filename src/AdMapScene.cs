/// <summary>
/// Scene type built on BaseScene that adds no members of its own.
/// </summary>
public class AdMapScene : BaseScene {

}
