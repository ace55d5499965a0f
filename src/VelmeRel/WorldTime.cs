/*
 * Provides the current date from a web time service and caches it, so calls within fifteen minutes
 * add the locally elapsed time instead of making a new request. The instance is created on first
 * use if none is in the scene and survives scene loads. It is cleared on destroy so the next
 * access recreates it. Results come back through onDone or onError callbacks.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

namespace VelmeRel
{
    public class WorldTime : MonoBehaviour
    {
        static WorldTime _instance;
        public static string url = "https://api.timezonedb.com/v2.1/get-time-zone?key=YOUR_API_KEY&format=json&by=zone&zone=Asia/Tehran";
        public static WorldTime Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_WorldTime");
                    _instance = go.AddComponent<WorldTime>();
                }
                return _instance;
            }
        }
     
        void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        void OnDestroy()
        {
            _instance = null;
        }

        DateTime localFetchingTime;
        DateTime lastFetchedTime;
        int additionalDays = 0;

        public static void GetTime(Action<DateTime> onDone, Action<string> onError = null)
        {
            Instance.FetchTime(onDone, onError);
        }

        void FetchTime(Action<DateTime> onDone, Action<string> onError = null)
        {
            // localFetchingTime starts at DateTime.MinValue, so the first call always fetches.
            TimeSpan localSpended = DateTime.Now - localFetchingTime;

            if (localSpended.TotalMinutes > 15)
            {
                StartCoroutine(_FetchTime(onDone, onError));
            }
            else
            {
                // Cached path: the fetched date plus the time passed since it was fetched, with no
                // request made.
                DateTime time = lastFetchedTime + localSpended;
                if (onDone != null) onDone(time);
            }

        }

        IEnumerator _FetchTime(Action<DateTime> onDone, Action<string> onError)
        {
            DateTime dt = DateTime.MinValue;
            WWW w = new WWW(url);
            yield return w;
            if (!string.IsNullOrEmpty(w.error))
            {
                if (onError != null) onError(w.error);
                yield break;
            }
            string json = w.text;
            if (json.IndexOf("formatted") == -1)
            {
                if (onError != null) onError(json);
                yield break;
            }
            // Fixed offsets after the formatted key: its 9 letters plus the three characters ":"
            // put the year at +12, the month at +17 and the day at +20, for a value laid out as
            // YYYY-MM-DD. The time of day is dropped, so dt is midnight.
            string year = json.Substring(json.IndexOf("formatted") + 12, 4);
            string month = json.Substring(json.IndexOf("formatted") + 17, 2);

            string day = json.Substring(json.IndexOf("formatted") + 20, 2);
            Debug.Log(year + month + day);
            dt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
            lastFetchedTime = dt;
            localFetchingTime = DateTime.Now;
            // Debug builds shift the fetched result forward by additionalDays whole days.
            if (Debug.isDebugBuild)
            {
                TimeSpan ts = new TimeSpan(additionalDays, 0, 0, 0);
                if (onDone != null) onDone(dt + ts);

            }
            else
            {
                if (onDone != null) onDone(dt);
            }
        }
    }
}
