/*
 * Drives a native Android ad SDK through static calls on a single Java class. Initialize must run
 * first: it loads the class, starts the SDK and creates a persistent FreeToPayController object,
 * because every other method calls into the loaded class. CheckReadyFlag sends the player's
 * parameters and then asks for availability. ShowAd mutes audio and shows the loading window, and
 * FreeToPayController.ShowAdListiner undoes both when the ad closes.
 */
using Garmerel.Extension.Singleton;
using UnityEngine;

public class FreeToPay : HiddenInstance<FreeToPay>
{
    static AndroidJavaClass javaClass;

    void InitJavaClass()
    {
        Debug.Log("Init java class");
        // The class is held in a static field and loaded once; repeated calls return here.
        if (javaClass != null)
            return;
        javaClass = new AndroidJavaClass("unity.pfads.com.freetopay.FreeToPayDelegate");
        Debug.Log("Java class inited");
    }

    void InitializeSdk()
    {
        javaClass.CallStatic("Init");
    }

    void SetParams(string appId, string socialId, string uId, int age, string sex, string country, string city, bool autoPlay)
    {
        javaClass.CallStatic("SetParams", appId, socialId, uId, age, sex, country, city,autoPlay);        
    }

    public void ShowAd()
    {
        AudioListener.volume = 0f;
        WindowsManager.instance.ShowLoading();
        javaClass.CallStatic("ShowAd");
    }

    public void CheckReadyFlag()
    {
        var appId = "0";
        var socialId = "mobile";
        var userId = UserData.instance.uid;
        var age = 0;
        var sex = "0";
        var country = "0";
        var city = "0";        
        // On the local platform, the default values above and UserData.instance.uid are sent; on
        // other platforms, values from SettingsManager and UserData replace them.
        if (!SettingsManager.IsPlatform(PlatformLocal.name))
        {
            appId = "YOUR_FREETOPAY_APP_ID";
            socialId = SettingsManager.GetPlatform();
            userId = SettingsManager.GetId();

            age = UserData.instance.age;
            if (!string.IsNullOrEmpty(UserData.instance.sex) && UserData.instance.sex != "0")
                sex = UserData.instance.sex == "2" ? "male" : "female";
            if (!string.IsNullOrEmpty(UserData.instance.country))
                country = UserData.instance.country;
            if (!string.IsNullOrEmpty(UserData.instance.city))
                city = UserData.instance.city;
        }
        Debug.Log("Freetopay params: appId=" + appId + " socialId=" + socialId + " uId=" + userId + " age=" + age + " sex=" + sex +
                  " country=" + country + " city=" + city);
        SetParams(appId,socialId, userId, age, sex, country, city, true);
        javaClass.CallStatic("CheckAvailability");
    }

    public void Initialize()
    {
        InitJavaClass();
        InitializeSdk();

        //установка слушателей
        AddJavaListiner();
    }

    //слушатели 
    void AddJavaListiner()
    {
        var gameObject = new GameObject("FreeToPayController");
        gameObject.AddComponent<FreeToPayController>();
        // Kept across scene loads, so the controller outlives the scene that called Initialize.
        GameObject.DontDestroyOnLoad(gameObject);
    }
}
