/*
 * Keeps the player's subscription and registration state in obscured preferences and talks to a
 * web service, built on the url field, for subscription status, cancellation, balance, purchases
 * and the kelid grant. One scene object sets the static Instance in Awake and survives scene
 * loads. The static entry points forward to it, and each request runs as a coroutine that reports
 * back through done and error callbacks. Changes to registration raise OnUserStateChanged. Daily
 * rewards are raised through OnReward once WorldTime supplies the date, and the gift is the number
 * of days since LastRewardDay. Start must run before Purchase, since it fills SkuCodes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
namespace VelmeRel
{
    public class Alraren : MonoBehaviour
    {

        /// <summary>
        /// Set by Awake, so the last instance to wake wins. Nothing creates it on demand, so every
        /// static member that goes through Instance needs this object to exist in a loaded scene.
        /// </summary>
        static Alraren _instance;
        /// <summary>
        /// Shown by GetUserState while a check is in progress, and hidden again by _DoneUser,
        /// _FetchTime_Done or _FetchTime_OnError.
        /// </summary>
        public GameObject waitOverlay;
        /// <summary>
        /// When true, DoesNeedToSeeIntro decides by registration instead of by HasSeenIntro.
        /// </summary>
        public bool IsFreeFor48Hours = false;
        [Multiline]
        public string[] introText;

        public string inviteText;

        /// <summary>
        /// Start uses the first element as the default for CTgMission, so it must hold at least one
        /// entry on a first run.
        /// </summary>
        public int[] Tgmissions;
        /// <summary>
        /// Loaded from the KelidTarget preference in Start, or taken from Tgmissions[0] and saved
        /// there when that preference does not exist yet.
        /// </summary>
        public int CTgMission;
        /// <summary>
        /// در صورت 0 بودن نا محدود
        /// </summary>
        int maxReward = -1;
        public static Alraren Instance
        {
            get
            {
                return _instance;
            }
        }
        void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Raised with a gift count. _FetchTime_Done only stores LastRewardDay when something is
        /// subscribed here, so a reward that no listener receives is not marked as given.
        /// </summary>
        public static event Action<int> OnReward;
        public static event Action<bool> OnUserStateChanged;
        public static event Action<Messages> OnMessage;
        public static event Action OnSubscribtionRequest;
        public static event Action OnIntroDone;
        public static event Action<bool> ConfirmDone;

        public string url;

        /// <summary>
        /// Filled in Start. Purchase indexes it by id, so valid ids are 0 to 19, and Purchase must
        /// not run before Start.
        /// </summary>
        public static string[] SkuCodes = new string[20];

        /// <summary>
        /// The request builders fall back to this when SubscribtionPhoneNumber is empty, dropping
        /// its first character and prepending 98 (for example 0123 becomes 98123). In that case it
        /// must hold at least one character.
        /// </summary>
        public static string PhoneNumber
        {
            get
            {
                return ObscuredPrefs.GetString("AlrarenPhoneNumber");
            }
            set
            {
                ObscuredPrefs.SetString("AlrarenPhoneNumber", value);
            }
        }
        public static bool HasPhoneNumber
        {
            get
            {
                return ObscuredPrefs.HasKey("AlrarenPhoneNumber");
            }
        }
        /// <summary>
        /// Assigning this raises OnUserStateChanged through Instance, so it can only be set once
        /// Instance exists.
        /// </summary>
        public static bool IsRegisteredViaStore
        {
            get
            {
                return ObscuredPrefs.GetInt("AlrarenRegisteredViaStore") == 1;
            }
            set
            {
                ObscuredPrefs.SetInt("AlrarenRegisteredViaStore", value ? 1 : 0);
                Instance.UserStateChanged();
            }
        }
        /// <summary>
        /// Like IsRegisteredViaStore, assignment also raises OnUserStateChanged through Instance.
        /// </summary>
        public static bool IsRegisteredInServer
        {
            get
            {
                return ObscuredPrefs.GetInt("AlrarenRegisteredInServer") == 1;
            }
            set
            {
                ObscuredPrefs.SetInt("AlrarenRegisteredInServer", value ? 1 : 0);
                Instance.UserStateChanged();
            }
        }
        public static bool HasSeenIntro
        {
            get
            {
                return ObscuredPrefs.GetInt("HasWatchedIntro") == 1;
            }
            set
            {
                ObscuredPrefs.SetInt("HasWatchedIntro", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Day of year of the last reward, or -1 when none has been given. _FetchTime_Done compares
        /// it with today's day of year.
        /// </summary>
        static int LastRewardDay
        {
            get
            {
                return ObscuredPrefs.GetInt("AlrarenLastReward", -1);
            }
            set
            {
                ObscuredPrefs.SetInt("AlrarenLastReward", value);
            }
        }
        /// <summary>
        /// Saved by _RegisteredViaStore and sent in the cancel and status requests.
        /// </summary>
        private static string SubscribtionToken
        {
            get
            {
                return ObscuredPrefs.GetString("AlrarenSubscriptionToken");
            }
            set
            {
                ObscuredPrefs.SetString("AlrarenSubscriptionToken", value);
            }
        }
        private static string SubscribtionPhoneNumber
        {
            get
            {
                return ObscuredPrefs.GetString("AlrarenSubscriptionPhoneNumber");
            }
            set
            {
                ObscuredPrefs.SetString("AlrarenSubscriptionPhoneNumber", value);
            }
        }
        /// <summary>
        /// در صورتی که  در سرور یا در استور ثبت شده باشد
        /// </summary>
        public static bool IsRegistered
        {
            get
            {
                return IsRegisteredViaStore || IsRegisteredInServer;
            }
        }
       
        /// <summary>
        /// Fills SkuCodes and restores or seeds CTgMission. It then retries the kelid grant if an
        /// earlier attempt left the GiveKelid flag set.
        /// </summary>
        void Start()
        {
            SkuCodes[0] = "15";
            SkuCodes[1] = "16";
            SkuCodes[2] = "17";
            SkuCodes[3] = "18";
            SkuCodes[4] = "19";
            SkuCodes[5] = "20";
            SkuCodes[6] = "21";
            SkuCodes[7] = "22";
            SkuCodes[8] = "23";
            SkuCodes[9] = "24";
            SkuCodes[10] = "25";
            SkuCodes[11] = "26";
            SkuCodes[12] = "27";
            SkuCodes[13] = "28";
            SkuCodes[14] = "29";
            SkuCodes[15] = "30";
            SkuCodes[16] = "31";
            SkuCodes[17] = "32";
            SkuCodes[18] = "33";
            SkuCodes[19] = "34";
            if (ObscuredPrefs.HasKey("KelidTarget"))
            {
                CTgMission = ObscuredPrefs.GetInt("KelidTarget");
                
            }
            else
            {
                CTgMission = Tgmissions[0];
                ObscuredPrefs.SetInt("KelidTarget", CTgMission);
            }
            // errorKelid sets this flag on failure and KelidDone clears it, so a failed grant is
            // retried on every start until it succeeds.
            if (ObscuredPrefs.GetBool("GiveKelid"))
            {
                GiveKelid(KelidDone, errorKelid);
            }
        }
        /// <summary>
        /// Public entry for the kelid grant, using the same completion and failure handlers as the
        /// retry in Start.
        /// </summary>
        public void OnGiveKelid()
        {
            Debug.Log("GiveOnKelid");
            GiveKelid(KelidDone, errorKelid);
        }

        private void errorKelid(string obj)
        {
            ObscuredPrefs.SetBool("GiveKelid", true);
        }

        private void KelidDone()
        {
            if (ObscuredPrefs.GetBool("GiveKelid"))
            {
                ObscuredPrefs.DeleteKey("GiveKelid");
            }
        }

        public static void RegisteredViaStore(string token, string phoneNumber = "")
        {
            Instance._RegisteredViaStore(token, phoneNumber);
        }

       /// <summary>
       /// Order matters here. Setting the flag first raises OnUserStateChanged, then the token and
       /// number are saved, then a reward capped at one day is requested, and IntroWindow is told
       /// last if it is open.
       /// </summary>
       void _RegisteredViaStore(string token, string phoneNumber = "")
        {
            IsRegisteredViaStore = true;
            SubscribtionToken = token;
            SubscribtionPhoneNumber = phoneNumber;

            GiveRewardConsideringTime();
            if (IntroWindow.Instance != null)
            {
                IntroWindow.Instance.UserRegistered();
            }
        }
        void UserStateChanged()
        {
            if (OnUserStateChanged != null) OnUserStateChanged(IsRegistered);
        }
        /// <summary>
        /// Only one pending callback is kept, so a second GetUserState made before the first
        /// finishes replaces it.
        /// </summary>
        Action<bool> OnUserStateFetched;
        /// <summary>
        /// Shows waitOverlay and checks registration. For a registered user the overlay stays up
        /// until the time fetch has given the daily reward or failed.
        /// </summary>
        public static void GetUserState(Action<bool> OnUserStateFetched)
        {
            Instance.OnUserStateFetched = OnUserStateFetched;
            Instance.waitOverlay.SetActive(true);
            Instance.IsUserRegistered(Instance._DoneUser);
        }

        /// <summary>
        /// The callback runs before the reward check and receives only the registration result.
        /// </summary>
        void _DoneUser(bool isRegistered)
        {
            if (OnUserStateFetched != null) OnUserStateFetched(isRegistered);
            if (isRegistered)
            {
                WorldTime.GetTime(_FetchTime_Done, _FetchTime_OnError);
            }
            else
            {
                waitOverlay.SetActive(false);
            }
        }

        public static void GiveRewardConsideringTime()
        {
            Instance._CheckTimeAndGiveReward();
        }
        /// <summary>
        /// Sets the maxReward field to 1 before the fetch. The field is never reset, so later
        /// fetches through the one-argument _FetchTime_Done are also capped at one day. If the time
        /// cannot be fetched, one day is given anyway.
        /// </summary>
        void _CheckTimeAndGiveReward()
        {
            maxReward = 1;
            WorldTime.GetTime(_FetchTime_Done, _GiveRewardAnyway);
        }
        void _GiveRewardAnyway(string err)
        {
            GiveReward(1);
        }
        public static void GiveReward()
        {
            Instance.GiveReward(1);
        }
        /// <summary>
        /// With IsFreeFor48Hours the intro is needed until the user registers. Otherwise it is
        /// needed only until it has been seen once.
        /// </summary>
        public static bool DoesNeedToSeeIntro()
        {
            if (Instance.IsFreeFor48Hours)
            {
                return !IsRegistered;
            }
            return !HasSeenIntro;
        }
        /// <summary>
        /// Raises OnReward with 1 whatever days holds, and leaves LastRewardDay unchanged.
        /// </summary>
        void GiveReward(int days)
        {
            if (OnReward != null) OnReward(1);
        }
        /// <summary>
        /// Used as the WorldTime callback. It passes the maxReward field, which is -1 (no cap)
        /// until _CheckTimeAndGiveReward has set it to 1.
        /// </summary>
        void _FetchTime_Done(DateTime today)
        {
            _FetchTime_Done(today, maxReward);
        }
        /// <summary>
        /// Gives one day on first use and otherwise the number of days since LastRewardDay. A
        /// second call on the same day gives nothing.
        /// </summary>
        void _FetchTime_Done(DateTime today, int maxReward = -1)
        {
            int gift = 0;
            if (LastRewardDay == -1)
            {
                //for first time
                gift = 1;
            }
            else
            {
                // When the year has rolled over, the day of year of the previous December 31 is
                // added. For example, a last reward on day 360 and today on day 5, after a 365-day
                // year, gives -355 + 365 = 10.
                int diff = today.DayOfYear - LastRewardDay;
                if (diff < 0)
                {
                    // the last reward was in the year before
                    diff += new DateTime(today.Year - 1, 12, 31).DayOfYear;
                }
                if (diff > 0)
                {
                    gift = diff;
                }
            }
            if (gift > 0 && OnReward != null)
            {
                // Stored before capping. With diff 10 and maxReward 1, the gift is 1 and the count
                // restarts from today, so the other nine days are not carried over.
                LastRewardDay = today.DayOfYear;
                if (maxReward > 0)
                {
                    gift = Mathf.Min(maxReward, gift);
                }
                OnReward(gift);
            }
            // Hidden on every path, including when there is no gift.
            waitOverlay.SetActive(false);
        }
        void _FetchTime_OnError(string err)
        {

            ShowMessage(Messages.CannotConnectToServerToFetchTime);
            waitOverlay.SetActive(false);
        }

        /// <summary>
        /// Only raises OnSubscribtionRequest; the subscribers handle the rest.
        /// </summary>
        public void SubscribeRequest()
        {

            Debug.Log("alraren");
            if (OnSubscribtionRequest != null) OnSubscribtionRequest();

        }
        /// <summary>
        /// Passes token and phoneNumber on to _RegisteredViaStore.
        /// </summary>
        void subscribedSuccess(bool isSuccessful, string itemID, string token, string phoneNumber)
        {
            _RegisteredViaStore(token, phoneNumber);
        }
        public static void CancelSubscribtion(Action done, Action<string> error)
        {
            Instance._CancelSubscribtion(done, error);
        }

        void _CancelSubscribtion(Action done, Action<string> error)
        {
            string url = GetUrl() + "com.alraren.footbalia/purchases/subscriptions//tokens/"
                + SubscribtionToken + ":cancel?access_token=YOUR_ACCESS_TOKEN";

            string phone = string.Empty;
            if (string.IsNullOrEmpty(SubscribtionPhoneNumber))
            {
                phone = "98" + PhoneNumber.Substring(1);
            }
            else
            {
                phone = SubscribtionPhoneNumber;
            }

            // The request runs as a coroutine, and done or error is called when it finishes.
            StartCoroutine(_CancelSubscribtion(url, done, error));
        }
        IEnumerator _CancelSubscribtion(string url, Action done, Action<string> error)
        {
            WWW w = new WWW(url);
            yield return w;
            if (!string.IsNullOrEmpty(w.error))
            {
                if (error != null) error(w.error);

            }
            else
            {
                // Any response body without 404 in it counts as success. Success clears
                // IsRegisteredViaStore, which raises OnUserStateChanged.
                string txt = w.text.ToLower();

                if (txt.IndexOf("404") == -1)
                {
                    IsRegisteredViaStore = false;
                    if (done != null) done();
                }
                else
                {
                    if (error != null) error(w.text);
                }
            }
        }

        /// <summary>
        /// A store registration answers true at once without a request; otherwise the server is
        /// asked.
        /// </summary>
        public void IsUserRegistered(Action<bool> OnDone)
        {
            if (IsRegisteredViaStore)
            {
                if (OnDone != null) OnDone(true);
            }
            else
            {
                StartCoroutine(_IsUserRegistered(OnDone));
            }
        }
        IEnumerator _IsUserRegistered(Action<bool> OnDone)
        {

            string phone = string.Empty;
            if (string.IsNullOrEmpty(SubscribtionPhoneNumber))
            {
                phone = "98" + PhoneNumber.Substring(1);
            }
            else
            {
                phone = SubscribtionPhoneNumber;
            }

            // Queries the status with the saved token and with the phone chosen just above.
            string url = GetUrl() + "irancell.php?action=status&token=" + SubscribtionToken + "&phone=" + phone;

            WWW w = new WWW(url);
            yield return w;
            string code = w.text.ToLower();
            // Reads the value as the four characters after the second double quote that follows
            // subscribed, so it matches a quoted value. In {"subscribed":"true"} the first quote
            // closes the key, the second opens the value, and res is true. Missing quotes or no
            // subscribed key give false.
            int pos = code.IndexOf("subscribed");
            if (pos != -1)
            {
                pos = code.IndexOf("\"", pos);
                if (pos == -1)
                {
                    if (OnDone != null) OnDone(false);
                    yield break;
                }
                pos = code.IndexOf("\"", pos + 1);
                if (pos == -1)
                {
                    if (OnDone != null) OnDone(false);
                    yield break;
                }
                string res = code.Substring(pos + 1, 4);// "subscribed": false
                bool flag = false;
                if (res == "true")
                {
                    flag = true;
                }
                Debug.Log("Result=" + res);
                if (OnDone != null) OnDone(flag);
            }
            else
            {
                if (OnDone != null) OnDone(false);
            }
        }

        public static void GetBalance(Action<string> Result, Action<string> error)
        {
            Instance._GetBalance(Result, error);
        }
        //------------------------------------------------------
        void _GetBalance(Action<string> Result, Action<string> error)
        {
            string url = GetUrl() + "?action=status&phone={0}&sku={1}";
            string phone = string.Empty;
            if (string.IsNullOrEmpty(SubscribtionPhoneNumber))
            {
                phone = "98" + PhoneNumber.Substring(1);
            }
            else
            {
                phone = SubscribtionPhoneNumber;
            }
            // Fills {0} with the phone and {1} with 1, so the balance request always uses sku 1.
            string url2 = string.Format(url, phone, 1);

            Debug.Log(url2);
            StartCoroutine(_GetBalance(url2, Result, error));
        }
        //----------------------------------------------------------
        IEnumerator _GetBalance(string url, Action<string> Result, Action<string> error)
        {
            WWW w = new WWW(url);
            yield return w;
            if (!string.IsNullOrEmpty(w.error))
            {
                if (error != null) error(w.error);
            }
            else
            {
                string txt = w.text.ToLower();
                // A body without get_balance_accepted is reported through error with a fixed
                // message.
                int pos = txt.IndexOf("get_balance_accepted");
                Debug.Log(txt);
                if (pos == -1)
                {
                    if (error != null) error("! ﺪﺸﻧ ﺭﺍﺮﻗﺮﺑ ﻁﺎﺒﺗﺭﺍ");
                    yield break;
                }
                // The balance is the text between the first colon after data and the next comma,
                // kept as a string, so ..."data":250,... gives 250. When data is absent, only a
                // log line is written and neither callback runs.
                if (txt.IndexOf("data") != -1)
                { 
                    
                 pos = txt.IndexOf("data");      
                    Debug.Log("pos is " + pos);
                    pos = txt.IndexOf(":", pos) + 1;
                    int end = txt.IndexOf(",", pos);
                    
                    string num = txt.Substring(pos, end - pos);
                    Debug.Log("result is " + num);
                    if (Result != null) Result(num);
                }
                else  {Debug.Log ("Index not found")  ; }
                    
            }
        }
        /// <summary>
        /// id indexes SkuCodes, so it must be 0 to 19.
        /// </summary>
        public  static void Purchase(int id ,Action done, Action<string> error)
        {
            Instance._purchase(id, done, error);
         }

        void _purchase(int id,Action done, Action<string> error)
        {
            string url = GetUrl() + "?action=purchase&phone={0}&sku={1}";
            string phone = string.Empty;
            if (string.IsNullOrEmpty(SubscribtionPhoneNumber))
            {
                phone = "98" + PhoneNumber.Substring(1);
            }
            else
            {
                phone = SubscribtionPhoneNumber;
            }
            string url2 = string.Format(url, phone, SkuCodes[id]);
            
            Debug.Log(url2);
            StartCoroutine(_IEpurchase (url2, done, error));
        }
        IEnumerator _IEpurchase(string url, Action done, Action<string> error)
        {
            WWW w = new WWW(url);
            yield return w;
            // A network failure is reported with a fixed message instead of w.error.
            if (!string.IsNullOrEmpty(w.error))
            {
                if (error != null) error("ﯽﺷﻮﮕﯾﺯﺎﺑ ﺭﻭﺮﺳ ﺎﺑ ﻁﺎﺒﺗﺭﺍ ﺭﺩ ﺎﻄﺧ");
            }
            else
            {
                string txt = w.text.ToLower();
                // Success needs the body to contain error with no true anywhere after its first
                // occurrence, as in "error":false. A body without error, or with true after it,
                // goes to error with one of two fixed messages.
                int pos = txt.IndexOf("error");
                Debug.Log(txt);
                if (pos == -1)
                {
                    if (error != null) error("! ﺪﺸﻧ ﺍﺪﯿﭘ ﺮﻈﻧ ﺩﺭﻮﻣ ﻢﺘﯾﺁ");
                    yield break;
                }
                if (txt.IndexOf("true",pos) == -1)
                {
                        if (done != null) done();
                }
                else
                {
                    
                        if (error != null) error("! ﺪﯾﺭﺍﺪﻧ ﺪﯾﺮﺧ ﯼﺍﺮﺑ ﯽﻓﺎﮐ ﻥﻮﺗﮊ ﺎﻤﺷ");
                   
                }
            }
        }

        /// <summary>
        /// Start and OnGiveKelid call this with KelidDone and errorKelid, which maintain the
        /// GiveKelid retry flag.
        /// </summary>
        public static void GiveKelid(Action done, Action<string> error)
        {
            Instance._givekelid(done, error);
        }
        void _givekelid(Action done, Action<string> error)
        {
            string url = GetUrl() + "?action=kelid&phone={0}";
            string phone = string.Empty;
            if (string.IsNullOrEmpty(SubscribtionPhoneNumber))
            {
                phone = "98" + PhoneNumber.Substring(1);
            }
            else
            {
                phone = SubscribtionPhoneNumber;
            }
            string url2 = string.Format(url, phone);

            Debug.Log(url2);
            StartCoroutine(_IEKelid(url2, done, error));
        }

        IEnumerator _IEKelid(string url, Action done, Action<string> error)
        {
            WWW w = new WWW(url);
            yield return w;
            if (!string.IsNullOrEmpty(w.error))
            {
                if (error != null) error("ﯽﺷﻮﮕﯾﺯﺎﺑ ﺭﻭﺮﺳ ﺎﺑ ﻁﺎﺒﺗﺭﺍ ﺭﺩ ﺎﻄﺧ");
            }
            else
            {
                string txt = w.text.ToLower();
                int pos = txt.IndexOf("data");
                Debug.Log(txt);
                // true is checked before false, so a body with both after data counts as success.
                // A body without data gets the same fixed message as a network failure.
                if (pos != -1 && txt.IndexOf("true", pos) != -1)
                {
                    if (done != null) done();
                }
                else if (pos != -1 && txt.IndexOf("false", pos) != -1)
                {
                    if (error != null) error("! ﺪﯾﺍ ﻩﺩﻮﻤﻧ ﺖﻓﺎﯾﺭﺩ ﺍﺭ ﺪﯿﻠﮐ ﻦﯾﺍ ﻼﺒﻗ ﺎﻤﺷ");
                }
                else
                {
                    if (error != null) error("ﯽﺷﻮﮕﯾﺯﺎﺑ ﺭﻭﺮﺳ ﺎﺑ ﻁﺎﺒﺗﺭﺍ ﺭﺩ ﺎﻄﺧ");
                }
            }
        }

        /// <summary>
        /// Returns the url field unchanged on both branches. Callers append their path or query
        /// directly, so any separator must already be part of url.
        /// </summary>
        string GetUrl()
        {
            if (url.EndsWith("/"))
            {
                return url;
            }
            else
            {
                return url;
            }
        }

        /// <summary>
        /// Saves the number used by the request builders and raises OnIntroDone.
        /// </summary>
        public static void PhoneNumberRegistered(string _phoneNumber)
        {
            PhoneNumber = _phoneNumber;
            if (OnIntroDone != null) OnIntroDone();
        }
        /// <summary>
        /// Marks the intro as seen before opening scene -1 through GameManager.
        /// </summary>
        public static void IntroDone()
        {
            HasSeenIntro = true;
            GameManager.singleton.OpenScene(-1);
        }

        /// <summary>
        /// Loads the Intro scene only when the intro has not been seen; otherwise it finishes at
        /// once through IntroDone.
        /// </summary>
        public static void ShowIntro()
        {
            if (!HasSeenIntro)
            {
                Application.LoadLevel("Intro");
            }
            else
            {
                IntroDone();
            }
        }

        /// <summary>
        /// Used by _FetchTime_OnError to report a failed time fetch. With no subscriber to
        /// OnMessage, nothing is shown.
        /// </summary>
        public void ShowMessage(Messages messages)
        {
            if (OnMessage != null) OnMessage(messages);
        }
    }


   
}
