/*
 * Provides a lazily created singleton that reads supersale settings from Controls when it is first
 * accessed. It builds a market URL for the configured bundle id, checks whether that app is
 * installed, and grants the reward once. The granted flag lives in UserData.supersaleRewardGiven.
 * CheckSupersaleAvailability answers through a callback that, in the shown code, always runs
 * before the method returns.
 */
using UnityEngine;
using System;

public class SupersaleManager {
	static SupersaleManager _instance;
	private string _appParameter;

	/// <summary>
	/// The settings are read only here, so later changes in Controls are not seen by the instance.
	/// </summary>
	private SupersaleManager() {
		Initialization();
	}

	public int RewardValue { get; private set; }
	public static SupersaleManager Instance
	{
		get
		{	
			// Creates the instance on first access, without locking.
			if (_instance == null)
			{
				_instance = new SupersaleManager();
			}
			return _instance;
		}
	}

	void DefaultInitialization() {
		_appParameter = "me.supersale.app";
		RewardValue = 111;
	}

	void Initialization() {
		_appParameter = Controls.instance.supersaleAndroidBundleId;
		RewardValue = Controls.instance.supersaleRewardValue;
		Debug.Log("Supersale: _appParameter = " + _appParameter);
	}

	public void GiveReward() {
		// The flag is set before currency is added and is saved together with it, so repeated
		// calls add nothing.
		if (RewardGiven) {
			Debug.LogWarning("Reward for SuperSale app has already given!");
			return;
		}

		RewardGiven = true;
		UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, RewardValue);
		UserData.instance.Save(true);
	}

	public string AppUrl {
		get {
			string url = string.Empty;
			url = "market://details?id=" + _appParameter;
			return url;
		}
	}
	
	public bool IsAppInstalled {
		get {
			return Garmerel.Native.Crossplatform.DeviceInfo.IsAppInstalled(_appParameter);
		}
	}

	public void CheckSupersaleAvailability(Action<bool> OnCheckDone) {
		if (OnCheckDone == null) {
			Debug.LogError("CheckSupersaleAvailability: OnCheckDone is null!");
			return;
		}

		// The callback gets false when the reward was already given or the supersale is switched
		// off in Controls.
		if (RewardGiven || !Controls.instance.supersaleIsOn) {
			Debug.Log(string.Format("CheckSupersaleAvailability: is not available! RewardGiven = {0}, supersaleIsOn = {1}", RewardGiven, Controls.instance.supersaleIsOn));
			OnCheckDone(false);
			return;
		}

		string countryCode = UserData.instance.country;
		Debug.Log("CheckSupersaleAvailability: platform country is " + countryCode);

		// "0" is treated as unknown, the same as empty. A known code passes only for "ru",
		// "russia" or "россия", compared in lower case.
		if (!string.IsNullOrEmpty(countryCode) && countryCode != "0") {
			bool bOk = countryCode.ToLower() == "ru" ||
				countryCode.ToLower() == "russia" ||
				countryCode.ToLower() == "россия";

			OnCheckDone(bOk);
			return;
		}

		Action<string> GetCountryCodeAsyncDelegate = code => {
			Debug.Log("CheckSupersaleAvailability: country code is " + code);

			// Only "ru" passes here. Any other code falls back to checking whether the system
			// language is Russian.
			if (code.ToLower() == "ru") {
				OnCheckDone(true);
				return;
			}

			Debug.Log("CheckSupersaleAvailability: System Language is " + Application.systemLanguage.ToString());
			
			var isRussian = Application.systemLanguage == SystemLanguage.Russian;
			OnCheckDone(isRussian);
		};
		// No country lookup answers here, so the unknown code goes on to the language check.
		GetCountryCodeAsyncDelegate(countryCode ?? string.Empty);
	}

	/// <summary>
	/// The value is stored in UserData, so it lasts as long as the user's save does. Only
	/// GiveReward sets it.
	/// </summary>
	public bool RewardGiven {
		get {
			return UserData.instance.supersaleRewardGiven;
		}
		
		private set {
			UserData.instance.supersaleRewardGiven = value;
		}
	}
}
