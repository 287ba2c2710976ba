/*
 * Keeps one persistent Firebase bootstrapper across scenes. Start makes sure Firebase dependencies
 * are available. InitializeFirebase then sets the shared database root and auth handles, hooks
 * auth and messaging events, and asks RemoteCfg to load. Every failure path sets firebaseStatus to
 * FAILED and calls RemoteCfg.EndLoad so loading still finishes.
 */
using UnityEngine;
using Firebase;
using Firebase.Database;
using System;
using Firebase.RemoteConfig;
using Firebase.Auth;
using Firebase.Messaging;
using Firebase.Extensions;

public class FirebaseSDK : MonoBehaviour
{
    public static FirebaseSDK instance = null;
    public enum FirebaseStatus{INIT,READY,FAILED}
    public static FirebaseStatus firebaseStatus;
    //firebase DB
    public DatabaseReference db;
    public FirebaseAuth auth;
    // Use this for initialization
    void Awake()
    {
        // The first instance survives scene loads; a later copy destroys itself, so the event
        // handlers are hooked once.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {

        //get dependencies
        Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available)
        {
            // The continuation runs on Unity's main thread, since the setup below touches Unity
            // objects.
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWithOnMainThread(task =>
            {
                // Dependencies are checked again after the repair, and loading ends as failed if
                // they are still unavailable.
                dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                if (dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    firebaseStatus = FirebaseStatus.FAILED;
                    RemoteCfg.instance.EndLoad();
                }
            });
        }
        else
        {
            InitializeFirebase();
        }
    }
    protected virtual void InitializeFirebase()
    {
        // Set before setup, and back to FAILED if the code below throws.
        firebaseStatus = FirebaseStatus.READY;
        try {
            //set database
            db = FirebaseDatabase.DefaultInstance.RootReference;
            auth = FirebaseAuth.DefaultInstance;
            auth.StateChanged += AuthStateChanged;

            // Push token updates go to the uninstall tracker, and each received message is
            // reported to analytics by its id.
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;

            //get config
            RemoteCfg.instance.LoadRemoteConfig();

         }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            firebaseStatus = FirebaseStatus.FAILED;
            RemoteCfg.instance.EndLoad();
        }
    }
    public void OnTokenReceived(object sender, TokenReceivedEventArgs e){
        AppsFlyer.updateServerUninstallToken(e.Token);
    }
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e){
        AnalyticHelper.FireNotifications(e.Message.MessageId);
    }
    /// <summary>
    /// Auth sign-in changes are forwarded to CoreUser.
    /// </summary>
    void AuthStateChanged(object sender, EventArgs e)
    {
        CoreUser.instance.AuthStateChanged();
    }
}
