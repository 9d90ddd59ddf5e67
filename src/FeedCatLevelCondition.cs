/*
 * Level condition for feeding cats, read from JSON and using the locale key feedCat.
 */
using Newtonsoft.Json.Linq;

[System.Serializable]
public class FeedCatLevelCondition : BaseLevelCondition
{
	public override string localeName {
		get {
			return "feedCat";
		}
	}

	public FeedCatLevelCondition(JToken source) : base(source) { }
}
