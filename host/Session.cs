using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// One run of the game, as a device starts the app: statics as a new process has them, the
    /// save folder, the scenes and assets registered, then the Init scene; frames at a fixed rate.
    /// </summary>
    public static class Session
    {
        public const float FrameTime = 1f / 60f;
        static List<KeyValuePair<FieldInfo, object>> initialStatics;

        /// <summary>
        /// The outside servers the game's code names (its default song mirrors and file root, and
        /// Facebook's picture server). Runs never reach them: their requests go to this machine,
        /// where nothing answers, unless a setting points the game at a server here.
        /// </summary>
        static readonly string[] NamedServers =
        {
            "http://cdn1.example/", "http://cdn2.example/", "http://storage.example/", "https://storage.example/", "https://graph.facebook.com/"
        };

        static Session()
        {
            foreach (string server in NamedServers)
            {
                WWW.redirects[server] = "http://127.0.0.1:9/" + new Uri(server).Host + "/";
            }
            // Spare pool threads, so the game's Firebase callbacks never queue behind a busy pool.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
        }

        public static void Start(string dataPath, int seed = 1)
        {
            // A run still going is closed first, as the player leaves the app, so it saves.
            if (PlayerLoop.frameCount > 0)
            {
                Application.Quit();
            }
            PlayerLoop.Reset();
            RestoreStatics();
            // A new process has nobody signed in; the cloud database, a server, keeps its data.
            FirebaseAuth.DefaultInstance.Reset();
            Application.persistentDataPath = dataPath;
            Application.platform = RuntimePlatform.Android;
            Application.systemLanguage = SystemLanguage.English;
            Application.productName = "Rhythm Ball";
            Application.identifier = "com.example.rhythmball";
            UnityEngine.Random.InitState(seed);
            StoreCatalog();
            Scenes.Register();
            SceneManager.LoadScene("Init");
        }

        /// <summary>
        /// What the store answers for each product the game registers: its price in VND, the
        /// price text and the store's title (the app's name in brackets); sale products cost less.
        /// </summary>
        static void StoreCatalog()
        {
            string[] ids = { InAppPurchaser.kProductIDP1, InAppPurchaser.kProductIDP2, InAppPurchaser.kProductIDP3, InAppPurchaser.kProductIDP4, InAppPurchaser.kProductIDP5, InAppPurchaser.kProductIDP6, InAppPurchaser.kProductIDP7 };
            string[] sales = { InAppPurchaser.kProductIDP101, InAppPurchaser.kProductIDP102, InAppPurchaser.kProductIDP103, InAppPurchaser.kProductIDP104, InAppPurchaser.kProductIDP105, InAppPurchaser.kProductIDP106, InAppPurchaser.kProductIDP107 };
            string[] titles = { "No ads - Best value", "500 Diamonds", "1200 Diamonds", "2500 Diamonds", "6000 Diamonds", "Song album", "Song" };
            decimal[] prices = { 49000, 22000, 45000, 89000, 179000, 99000, 22000 };
            for (int i = 0; i < ids.Length; i++)
            {
                foreach (string id in new[] { ids[i], sales[i] })
                {
                    decimal price = id == sales[i] ? prices[i] * 7 / 10 : prices[i];
                    UnityPurchasing.Catalog[id] = (price, string.Format(CultureInfo.InvariantCulture, "{0:N0} ₫", price), titles[i] + " (" + Application.productName + ")");
                }
            }
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += FrameTime)
            {
                Frame();
            }
        }

        /// <summary>
        /// One frame. The short sleep lets work the game left on other threads (the Firebase
        /// callbacks) keep pace with frames that run faster than real time.
        /// </summary>
        public static void Frame()
        {
            PlayerLoop.Step(FrameTime);
            Thread.Sleep(1);
        }

        /// <summary>
        /// Runs frames until condition holds; false if it did not within maxSeconds.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 20f)
        {
            for (float t = 0; t < maxSeconds; t += FrameTime)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>
        /// Puts every static field of the game and its plug-ins back to the value it had before
        /// the first run, collections as fresh copies, as a new process would.
        /// </summary>
        static void RestoreStatics()
        {
            if (initialStatics == null)
            {
                initialStatics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (Assembly assembly in new[] { typeof(GameController).Assembly, typeof(iTween).Assembly })
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.IsGenericTypeDefinition)
                        {
                            continue;
                        }
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (!field.IsLiteral)
                            {
                                initialStatics.Add(new KeyValuePair<FieldInfo, object>(field, Copy(field.GetValue(null))));
                            }
                        }
                    }
                }
                return;
            }
            foreach (var pair in initialStatics)
            {
                if (!pair.Key.IsInitOnly)
                {
                    pair.Key.SetValue(null, Copy(pair.Value));
                }
                else if (pair.Key.GetValue(null) is IList list && !list.IsFixedSize)
                {
                    list.Clear();
                    foreach (object item in (IEnumerable)pair.Value)
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    ClearSet(pair.Key.GetValue(null), pair.Value);
                }
            }
        }

        static object Copy(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }
            if (value is IEnumerable && !(value is string) && value.GetType().IsGenericType)
            {
                try
                {
                    return Activator.CreateInstance(value.GetType(), value);
                }
                catch (MissingMethodException)
                {
                }
            }
            return value;
        }

        // Read-only sets and dictionaries are emptied and refilled in place.
        static void ClearSet(object current, object initial)
        {
            if (current == null || current is string || !(current is IEnumerable))
            {
                return;
            }
            MethodInfo clear = current.GetType().GetMethod("Clear", Type.EmptyTypes);
            MethodInfo add = current.GetType().GetMethod("Add");
            if (clear == null || add == null)
            {
                return;
            }
            clear.Invoke(current, null);
            foreach (object item in (IEnumerable)initial)
            {
                if (add.GetParameters().Length == 1)
                {
                    add.Invoke(current, new[] { item });
                }
                else
                {
                    Type pairType = item.GetType();
                    add.Invoke(current, new[] { pairType.GetProperty("Key").GetValue(item), pairType.GetProperty("Value").GetValue(item) });
                }
            }
        }
    }
}
