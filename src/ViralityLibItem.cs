/*
 * Serializable data record for a sharing post: lists of localization keys for titles and texts,
 * type strings, drops, a count limit and picture ids. Its properties pick a random key from a list
 * and return it either localized or raw. Price and needs are marked NonSerialized, so
 * deserialization never fills them and code must set them.
 */
using System;
using System.Collections.Generic;
using PFExtensions;

[Serializable]
public class ViralityLibItem : BaseLibItem {
	// Text variables
	[UnityEngine.SerializeField] public System.Collections.Generic.List<string> virality_title_array;
	[UnityEngine.SerializeField] public System.Collections.Generic.List<string> virality_text_array;
	[UnityEngine.SerializeField] public string virality_extra_text;

	[UnityEngine.SerializeField] public System.Collections.Generic.List<string> wall_title_array;
	[UnityEngine.SerializeField] public System.Collections.Generic.List<string> wall_text_array;
	[UnityEngine.SerializeField] public System.Collections.Generic.List<string> wall_extra_text_array;

	[UnityEngine.SerializeField] public string link_text;

	// Type variables
	[UnityEngine.SerializeField] public string type;
	[UnityEngine.SerializeField] public string post_type;
	[UnityEngine.SerializeField] public string virality_type;

	// Item variables
	[NonSerialized] public Price price;
	/// <summary>
	/// The only item field that is serialized; price and needs around it are not.
	/// </summary>
	[UnityEngine.SerializeField] public Drops drops;
	[NonSerialized] public Needs needs;

	// Other variables
	[UnityEngine.SerializeField] public int count_limitation;
	[UnityEngine.SerializeField] public int giveVirality;
	[UnityEngine.SerializeField] public string wall_picture;
	[UnityEngine.SerializeField] public string mobile_wall_picture_id;

	/// <summary>
	/// Each read picks again, so two reads may return different localized texts.
	/// </summary>
	public string wallMessage {
		get {
			return LocaleManager.instance.GetItem(wall_text_array.GetRandomElement(), null);
		}
	}

	/// <summary>
	/// Localized virality text, a random entry like wallMessage.
	/// </summary>
	public string viralityMessage {
		get {
			return LocaleManager.instance.GetItem(virality_text_array.GetRandomElement(), null);
		}
	}

	/// <summary>
	/// Returns a raw key, not localized text; title and text ids are picked independently, so a
	/// title and text read one after the other need not belong together.
	/// </summary>
	public string ViralityTitleId {
		get {
			return virality_title_array.GetRandomElement();
		}
	}

	public string ViralityTextId {
		get {
			return virality_text_array.GetRandomElement();
		}
	}

	/// <summary>
	/// Raw wall title key, picked afresh on each read.
	/// </summary>
	public string WallTitleId {
		get {
			return wall_title_array.GetRandomElement();
		}
	}

	/// <summary>
	/// Picked separately from wallMessage, so it need not be the key behind that text.
	/// </summary>
	public string WallTextId {
		get {
			return wall_text_array.GetRandomElement();
		}
	}
}
