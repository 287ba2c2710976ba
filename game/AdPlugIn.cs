using System;
#if !UNITY_EDITOR && UNITY_ANDROID
using UnityEngine;
internal class Module
{

    public static void AdShowFailed()
    {
        using (AndroidJavaObject jc = new AndroidJavaObject("com.kuaiyouxi.gamepad.sdk.shell.assist.SDKAssist"))
        {
            jc.CallStatic("showInterstitial");
        }
    }
    public static void InitAndroidCustomAPI()//请把这个方法放到打开应用时执行一次就可以了
    {
        UnityEngine.GameObject apiObject = new UnityEngine.GameObject("AndroidCustomAPI");
        apiObject.AddComponent<AndroidCustomAPI>();
        UnityEngine.Object.DontDestroyOnLoad(apiObject);
    }
    public static void AdShowBanner()
    {
        using (AndroidJavaObject jc = new AndroidJavaObject("com.mobbanana.host.MobAssist"))
        {
            jc.CallStatic("showOtherInsert");
        }
    }
    public static void HideBanner()
    {
        using (AndroidJavaObject jc = new AndroidJavaObject("com.mobbanana.host.MobAssist"))
        {
            jc.CallStatic("CloseOtherInsert");
        }
    }
    public void AdShowLog()
    {
        AndroidJavaObject jc = new AndroidJavaObject("com.kuaiyouxi.gamepad.sdk.shell.assist.SDKAssist");
        jc.CallStatic("showLog");
    }

    public static bool isRewardLoaded(string tag)
    {
        UnityEngine.Debug.Log("qq  isAvailable");
        if ((UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android))
        {

            UnityEngine.AndroidJNIHelper.debug = false;
            using (AndroidJavaClass jc = new AndroidJavaClass("com.fwunfe.zxky.business.AdBusiness"))
            {
                object[] args = { tag };
                return jc.CallStatic<bool>("isVideoReady", args);
            }
        }
        return false;
    }

    public static void ShowNote()
    {
        AndroidJavaObject jc = new AndroidJavaObject("com.kuaiyouxi.gamepad.sdk.shell.assist.SDKAssist");
        jc.CallStatic("showLog");
    }
}
//广告激励回调类
public class AndroidCustomAPI : UnityEngine.MonoBehaviour
{
    public static AndroidCustomAPI instance;
    public AndroidCustomAPI()
    {

    }
    void Awake()
    {
        gameObject.name = this.GetType().ToString();
        DontDestroyOnLoad(this);
    }

    public void OnRewardCall(string adtype)
    {
        UnityEngine.Debug.Log("pay_ AndroidCustomAPI.OnRewardCallback(), adtype is " + adtype);
        if (adtype.Equals("reward"))//播放完视频获取奖励
        {
            UnityEngine.Debug.Log("");
            AdsManager.instance.rewardCompleteStep = 1;
            AdsManager.instance.CheckCompleteAdRewarded();
        }
        if (adtype.Equals("adfailed"))//拉取广告失败
        {
            UnityEngine.Debug.Log("");
            AdsManager.instance.RewardedVideoAdSkipped();
        }
        if (adtype.Equals("raffle"))//抽奖处理
        {
            UnityEngine.Debug.Log("");
        }
        if (adtype.Equals("skin"))//皮肤
        {
            UnityEngine.Debug.Log("");
        }

    }
    public void OnTestCall(string str)
    {
    }
}
#endif
