/// <summary>
/// Holds placeholder tokens in braces for user and friend fields such as name, full name, level,
/// score and sex, plus level and zone titles, as compile-time string constants so other code can
/// refer to them by name instead of repeating the literals.
/// </summary>
public class Macros {

	public const string USER_SEX_SEX             = "{user.sex:sex}";
	public const string FRIEND_SEX_SEX             = "{friend.sex:sex}";
	public const string USER_NAME                = "{user.name}";
	public const string FRIEND_NAME              = "{friend.name}";
	
	public const string USER_FULLNAME            = "{user.fullname}";
	public const string FRIEND_FULLNAME          = "{friend.fullname}";
	public const string USER_LEVEL               = "{user.level}";
	public const string LEVEL_TITLE              = "{level.title}";
	public const string USER_LEVEL_NUM			 = "{user.level.num}";
	public const string LEVEL_NUM				 = "{level.num}";
	public const string FRIEND_LEVEL             = "{friend.level}";
	public const string FRIEND_LEVEL_NUM         = "{friend.level.num}";	
	public const string USER_SCORE               = "{user.score}";
	public const string FRIEND_SCORE             = "{friend.score}";
	public const string ZONE_TITLE				 = "{zone.title}";
}
