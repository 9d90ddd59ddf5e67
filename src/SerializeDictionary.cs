/*
 * Keeps key/value pairs in a serialized list and lazily builds a lookup dictionary from it on
 * first access. Set and Remove update both so they stay in step. Subclasses supply the concrete
 * pair type derived from SerializeKeyAndValue. A duplicate key in the list makes the rebuild
 * throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class SerializeDictionary<TKey, TValue, TPair> where TPair : SerializeKeyAndValue<TKey,TValue>
{
	[SerializeField]
	private List<TPair> list = new List<TPair>();

	private Dictionary<TKey, TValue> dict;

	protected SerializeDictionary(){}


	public Dictionary<TKey, TValue> GetDict()
	{
		if(null == dict)
			dict = ConvertListToDictionary(list);
		return dict;
	}

	protected void Set(TPair pair)
	{
		if(null == list)
			list = new List<TPair>();
		if(null == dict)
			dict = ConvertListToDictionary(list);

		// Finds the key by a linear scan of the list. An existing key gets its value replaced in
		// place, so each key keeps one entry.
		var item = ContainsKey(pair.Key);

		if(null != item)
		{
			item.Value = pair.Value;
			dict[item.Key] = item.Value;
		}
		else
		{
			list.Add(pair);
			dict.Add(pair.Key, pair.Value);
		}
	}

	public TValue GetValue(TKey key)
	{
		TValue ret;
		ret = default(TValue);
		// A missing key yields default(TValue), such as 0 or null, without an exception.
		GetDict().TryGetValue(key, out ret);

		return ret;
	}

	public void Remove(TKey key)
	{
		if(null == list)
			return;
		if(null == dict)
			GetDict();
		
		var item = ContainsKey(key);
		if(null != item)
		{
			list.Remove(item);
			dict.Remove(key);
		}
	}

	private TPair ContainsKey(TKey key)
	{
		foreach(var item in list)
		{
			if(item.Key.Equals (key))
			{
				return item;
			}
		}
		return null;
	}

	private Dictionary<TKey, TValue> ConvertListToDictionary(List<TPair> list)
	{
		var tmpDict = new Dictionary<TKey, TValue>();
		foreach(var item in list)
		{
			tmpDict.Add(item.Key, item.Value);
		}

		return tmpDict;
	}

	public ICollection<TKey> Keys
	{
		get { return GetDict().Keys; }
	}

	public ICollection<TValue> Values
	{
		get { return GetDict().Values; }
	}
}

[Serializable]
public abstract class SerializeKeyAndValue<TKey, TValue>
{
	public TKey Key;
	public TValue Value;

	public SerializeKeyAndValue(TKey key, TValue value)
	{
		Key = key;
		Value = value;
	}
}
