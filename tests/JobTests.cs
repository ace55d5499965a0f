using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using VelmeRel;
using Xunit;

// Each test builds the Intro level through the example's scene, with the settings pointed at the servers' stand-in.
public class JobTests : IDisposable
{
    /// <summary>
    /// Dead is a loopback port expected to refuse connections; tests use it where a request must
    /// fail.
    /// </summary>
    const string Phone = "09121234567", Other = "09350000000", Dead = "http://127.0.0.1:1/";
    static List<int> rewards = new List<int>();
    static List<Messages> messages = new List<Messages>();
    static List<bool> states = new List<bool>();
    static int subscribeRequests;

    /// <summary>
    /// The static handlers are added once for the class, not per instance, so they never pile up;
    /// each instance only clears the lists they fill.
    /// </summary>
    static JobTests()
    {
        Alraren.OnReward += r => rewards.Add(r);
        Alraren.OnMessage += m => messages.Add(m);
        Alraren.OnUserStateChanged += s => states.Add(s);
        Alraren.OnSubscribtionRequest += () => subscribeRequests++;
    }

    readonly Servers servers = new Servers();
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    GetPhoneSceneController controller;
    HamrahAval hamrahAval;

    public JobTests()
    {
        // Redirected first, so that logs from Awake and Start, SMS codes and plug-in calls all
        // land in the log that tests search.
        Console.SetOut(log);
        ObscuredPrefs.DeleteAll();
        rewards.Clear();
        messages.Clear();
        states.Clear();
        subscribeRequests = 0;
        Start();
        Alraren.PhoneNumber = Phone;
    }

    public void Dispose()
    {
        // Reset also destroys objects kept across loads, such as GameManager, so the next test
        // starts empty.
        Player.Reset();
        servers.Dispose();
        Console.SetOut(console);
    }

    // The app starts: the Intro level and its first frame; the prefs stay.
    void Start()
    {
        // Prefs are left alone here, so a second Start in a test sees what the first run saved.
        Player.Reset();
        Scene.Build(servers.Url);
        Player.Frame();
        controller = GameObject.Find("Canvas").GetComponent<GetPhoneSceneController>();
        hamrahAval = GameObject.Find("HamrahAval").GetComponent<HamrahAval>();
    }

    /// <summary>
    /// done is checked before any frame runs, so a condition that is already true costs no frame.
    /// Otherwise frames run 5 ms apart, and the test fails after 10 s.
    /// </summary>
    static void Until(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Player.Frame();
            Thread.Sleep(5);
        }
    }

    static void Settle()
    {
        Until(() => !Player.Waiting);
    }

    // Runs frames until the call answers through one of its callbacks: the result, or "error: ...".
    static string Answer(Action<Action<string>, Action<string>> call)
    {
        string answer = null;
        call(r => answer = r, e => answer = "error: " + e);
        Until(() => answer != null);
        return answer;
    }

    bool? Subscribe(string phone)
    {
        bool? done = null;
        hamrahAval.Subscribe(phone, d => done = d, e => { });
        Until(() => hamrahAval.CodePanel.activeSelf);
        hamrahAval.ConfirmText.text = servers.Code(phone);
        hamrahAval.ConfirmCode();
        Until(() => done != null);
        return done;
    }

    string CarrierPurchase(string phone, string code)
    {
        string answer = null;
        // The success callback keeps only its first result.
        hamrahAval.Purchase(phone, HamrahAval.SkuCodes[0], d => answer = answer ?? d.ToString(), e => answer = "error: " + e);
        Until(() => hamrahAval.PuCodePanel.activeSelf);
        // A null code types the real one; any other string is typed as given.
        hamrahAval.PuConfirmText.text = code ?? servers.Code(phone);
        hamrahAval.ConfirmPUCode();
        Until(() => answer != null);
        Settle();
        return answer;
    }

    [Fact]
    public void IntroPagesTurnToTheLastLayout()
    {
        IntroWindow intro = controller.introWindow;
        string[] pages = Alraren.Instance.introText;
        Assert.True(intro.myGameObject.activeSelf);
        Assert.Equal(pages[0], intro.text.text);
        Assert.Equal(Alraren.Instance.inviteText, intro.inviteButtonText.text);
        // The loop starts at 1: three pages take two clicks, and the last layout must stay hidden
        // until the final click.
        for (int i = 1; i < pages.Length; i++)
        {
            Assert.False(intro.lastPageLayout.activeSelf);
            intro.NextPage_Click();
            Assert.Equal(pages[i], intro.text.text);
        }
        Assert.True(intro.lastPageLayout.activeSelf);
        Assert.False(intro.otherPagesLayout.activeSelf);

        intro.Activate(null);
        Assert.Equal(pages[0], intro.text.text);
        Assert.True(intro.otherPagesLayout.activeSelf);
    }

    [Fact]
    public void CloseAndRegisterLeaveTheIntro()
    {
        // While the free period is on, closing asks for confirmation and keeps the intro; when it
        // is off, closing shuts the intro and goes to Menu.
        Alraren.Instance.IsFreeFor48Hours = true;
        controller.introWindow.CloseButton_Click();
        Assert.Equal(controller.exitConfirmText, controller.messageBox.messageText.text);
        Assert.True(controller.introWindow.myGameObject.activeSelf);

        Alraren.Instance.IsFreeFor48Hours = false;
        controller.introWindow.CloseButton_Click();
        Assert.False(controller.introWindow.myGameObject.activeSelf);
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.True(Alraren.HasSeenIntro);

        // The Menu load destroyed the intro, so the level is rebuilt before trying Register.
        Alraren.HasSeenIntro = false;
        Start();
        controller.introWindow.Register_Click();
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.True(Alraren.HasSeenIntro);
    }

    [Fact]
    public void BackKeyGoesBackThenAsksToQuit()
    {
        controller.introWindow.Deactivate();
        // Press only arms the key: the next Frame sees it as down, then clears it, so each Escape
        // lasts one frame.
        Player.Press(KeyCode.Escape);
        Player.Frame();
        Assert.False(controller.phoneSectionGameObject.activeSelf);
        Assert.True(controller.introWindow.myGameObject.activeSelf);

        Player.Press(KeyCode.Escape);
        Player.Frame();
        Assert.Equal(controller.exitConfirmText, controller.messageBox.messageText.text);
        Assert.True(controller.messageBox.questionLayout.activeSelf);
        controller.messageBox.YesButton_Click();
        Assert.True(Player.HasQuit);
    }

    [Fact]
    public void MessageBoxQueuesAndAnswers()
    {
        MessageBox box = controller.messageBox;
        box.Show("first");
        box.Show("second");
        Assert.Equal("first", box.messageText.text);
        box.OKButton_Click();
        Assert.Equal("second", box.messageText.text);
        Assert.True(box.messageLayout.activeSelf);
        box.OKButton_Click();
        Assert.False(box.myGameObject.activeSelf);

        string answer = "";
        box.Ask("sure?", () => answer += "yes", () => answer += "no");
        box.YesButton_Click();
        box.Ask("sure?", () => answer += "yes", () => answer += "no");
        box.NoButton_Click();
        Assert.Equal("yesno", answer);
    }

    [Fact]
    public void WorldTimeIsFetchedThenReused()
    {
        servers.Date = new DateTime(2026, 3, 10, 12, 0, 0);
        DateTime? time = null;
        WorldTime.GetTime(t => time = t);
        Until(() => time != null);
        Assert.Equal(new DateTime(2026, 3, 10), time);

        WorldTime.url = Dead;
        time = null;
        // No frame runs here, so the date must come from the earlier answer, not from a new
        // request.
        WorldTime.GetTime(t => time = t);
        Assert.Equal(new DateTime(2026, 3, 10), time.Value.Date);

        // After a relaunch, the dead address gives the error callback instead.
        Start();
        WorldTime.url = Dead;
        string error = null;
        WorldTime.GetTime(t => { }, e => error = e);
        Until(() => error != null);

        // An answer without the time, as a time API's error reply.
        WorldTime.url = servers.Url + "/";
        error = null;
        WorldTime.GetTime(t => { }, e => error = e);
        Until(() => error != null);
    }

    [Fact]
    public void DailyRewardCountsTheDays()
    {
        // The first claim gives 1, a claim three days later gives 3, and a second claim on the
        // same day adds nothing.
        Alraren.IsRegisteredViaStore = true;
        servers.Date = new DateTime(2026, 3, 10);
        Alraren.GetUserState(null);
        Settle();
        Assert.Equal(new[] { 1 }, rewards);
        Assert.False(Alraren.Instance.waitOverlay.activeSelf);

        Start();
        servers.Date = new DateTime(2026, 3, 13);
        Alraren.GetUserState(null);
        Settle();
        Alraren.GetUserState(null);
        Settle();
        Assert.Equal(new[] { 1, 3 }, rewards);

        Start();
        // Without the time API, the direct reward still gives 1, while GetUserState raises the
        // connection message; no earlier call raised one.
        WorldTime.url = Dead;
        Alraren.GiveRewardConsideringTime();
        Settle();
        Assert.Equal(new[] { 1, 3, 1 }, rewards);
        Alraren.GetUserState(null);
        Settle();
        Assert.Equal(new[] { Messages.CannotConnectToServerToFetchTime }, messages);

        // Over the new year: December 30th, then January 2nd.
        Start();
        // Three days apart across the year end still give 3, so days are counted on whole dates,
        // not by day of the year.
        servers.Date = new DateTime(2026, 12, 30);
        Alraren.GetUserState(null);
        Settle();
        Start();
        servers.Date = new DateTime(2027, 1, 2);
        Alraren.GetUserState(null);
        Settle();
        Assert.Equal(3, rewards[rewards.Count - 1]);
    }

    [Fact]
    public void UserStateAsksTheGameServer()
    {
        servers.Pay(Phone);
        Assert.True(Subscribe(Phone));
        bool? state = null;
        Alraren.GetUserState(s => state = s);
        Until(() => state != null);
        Assert.True(state);
        Settle();
        Assert.False(Alraren.Instance.waitOverlay.activeSelf);

        // Another number that never subscribed gives false, and the wait overlay is hidden again
        // either way.
        Alraren.PhoneNumber = Other;
        state = null;
        Alraren.Instance.IsUserRegistered(s => state = s);
        Until(() => state != null);
        Assert.False(state);
        state = null;
        Alraren.GetUserState(s => state = s);
        Until(() => state != null);
        Assert.False(Alraren.Instance.waitOverlay.activeSelf);
    }

    [Fact]
    public void StoreRegistrationRewardsAndClosesTheIntro()
    {
        // Registration takes effect at once, including the state event and the Menu load; only the
        // reward needs frames.
        Alraren.RegisteredViaStore("store-token", Phone);
        Assert.True(Alraren.IsRegisteredViaStore);
        Assert.Equal(new[] { true }, states);
        Assert.Equal("Menu", Application.loadedLevelName);
        Settle();
        Assert.Equal(new[] { 1 }, rewards);
    }

    [Fact]
    public void CancelSubscriptionOnlyOfASoldToken()
    {
        servers.Sell("sold-token");
        Alraren.RegisteredViaStore("other-token");
        Assert.StartsWith("error", Answer((done, error) => Alraren.CancelSubscribtion(() => done("done"), error)));
        Assert.True(Alraren.IsRegisteredViaStore);

        Alraren.RegisteredViaStore("sold-token");
        Assert.Equal("done", Answer((done, error) => Alraren.CancelSubscribtion(() => done("done"), error)));
        Assert.False(Alraren.IsRegisteredViaStore);
    }

    [Fact]
    public void TokensAreCountedAndSpent()
    {
        // With one token, the balance is 1, a purchase leaves 0, and the next purchase is refused
        // for lack of tokens.
        servers.SetTokens(Phone, 1);
        Assert.Equal(1, int.Parse(Answer(Alraren.GetBalance)));
        Assert.Equal("done", Answer((done, error) => Alraren.Purchase(0, () => done("done"), error)));
        Assert.Equal(0, int.Parse(Answer(Alraren.GetBalance)));
        Assert.StartsWith("error", Answer((done, error) => Alraren.Purchase(0, () => done("done"), error)));
    }

    [Fact]
    public void KeyRewardIsGivenOnceAndRetried()
    {
        // With the server unreachable, the key reward is saved in prefs as pending.
        Alraren.Instance.url = Dead;
        Alraren.Instance.OnGiveKelid();
        Settle();
        Assert.True(ObscuredPrefs.GetBool("GiveKelid"));

        Start();
        Settle();
        Assert.False(ObscuredPrefs.HasKey("GiveKelid"));
        Assert.StartsWith("error", Answer((done, error) => Alraren.GiveKelid(() => done("done"), error)));
        // An answer without data, from another service.
        Alraren.Instance.url = servers.Url + "/v2.1/get-time-zone";
        Assert.StartsWith("error", Answer((done, error) => Alraren.GiveKelid(() => done("done"), error)));
    }

    [Fact]
    public void OperatorSubscription()
    {
        servers.Pay(Phone);
        bool? done = null;
        hamrahAval.Subscribe(Phone, d => done = d, e => { });
        Until(() => hamrahAval.CodePanel.activeSelf);
        string code = servers.Code(Phone);
        hamrahAval.ResendCode();
        Settle();
        Assert.NotEqual(code, servers.Code(Phone));
        code = servers.Code(Phone);
        hamrahAval.ConfirmText.text = "0000";
        hamrahAval.ConfirmCode();
        Settle();
        Assert.NotEqual(code, servers.Code(Phone));
        Assert.True(hamrahAval.CodePanel.activeSelf);
        hamrahAval.ConfirmText.text = servers.Code(Phone);
        hamrahAval.ConfirmCode();
        Until(() => done != null);
        Assert.True(done);
        Assert.False(hamrahAval.CodePanel.activeSelf);
        Assert.Equal("True", Answer((result, error) => hamrahAval.GetStatus(Phone, s => result(s.ToString()))));

        Alraren.IsRegisteredViaStore = true;
        Assert.Equal("done", Answer((result, error) => hamrahAval.UnSubscribe(Phone, () => result("done"), error)));
        Assert.False(Alraren.IsRegisteredViaStore);
        Assert.Equal("False", Answer((result, error) => hamrahAval.GetStatus(Phone, s => result(s.ToString()))));

        // A phone that is not paying confirms the code but ends unsubscribed, so Subscribe gives
        // false.
        Assert.False(Subscribe(Other));
    }

    [Fact]
    public void OperatorCarrierPurchase()
    {
        servers.Pay(Phone);
        // A paid phone gives True and the panel closes. For an unpaid phone, the gateway's consume
        // answers unpaid, giving False. A wrong code gives the client's error text.
        Assert.Equal("True", CarrierPurchase(Phone, null));
        Assert.False(hamrahAval.PuCodePanel.activeSelf);
        Assert.Equal("False", CarrierPurchase(Other, null));
        Assert.Equal("error: Code is wrong", CarrierPurchase(Phone, "0000"));
    }

    [Fact]
    public void InAppPurchaseGoesThroughTheStore()
    {
        int? bought = null;
        InAppPurchases.Instance.Buy(1, i => bought = i);
        Assert.Contains("com.bazaar.purchase.BuyActivity.OpenActivityForPurchase(coins_500", log.ToString());
        Settle();
        Assert.Null(bought);

        // The success message carries the item id and the purchase token, separated by a comma,
        // and the item's index and price are then reported.
        AndroidBridge.Instance.PurhcaseSucceed("coins_500,purchase-token");
        Assert.Equal(1, bought);
        Assert.Contains("analytics: bought coins_500 for 4000", log.ToString());
    }

    [Fact]
    public void AndroidPluginReceivesTheCalls()
    {
        AndroidBridge.Instance.SetAlarm(7, "Reward", "Your daily reward waits", 3600);
        AndroidBridge.Instance.SendEmail("team@example.com", "Hello", "Body");
        Assert.Contains("com.mtz.nativecode.AndroidNative.SetAlarm(7, Reward, Your daily reward waits, 3600)", log.ToString());
        Assert.Contains("com.mtz.nativecode.AndroidNative.SendEmail(team@example.com, Hello, Body)", log.ToString());
    }

    [Fact]
    public void EntryPoints()
    {
        Alraren.HasSeenIntro = true;
        Alraren.ShowIntro();
        Assert.Equal("Menu", Application.loadedLevelName);
        Alraren.HasSeenIntro = false;
        Alraren.ShowIntro();
        Assert.Equal("Intro", Application.loadedLevelName);

        Alraren.Instance.IsFreeFor48Hours = true;
        // During the free period the intro is still needed, until the user registers via the
        // store.
        Assert.True(Alraren.DoesNeedToSeeIntro());
        Alraren.IsRegisteredViaStore = true;
        Assert.False(Alraren.DoesNeedToSeeIntro());

        Alraren.Instance.SubscribeRequest();
        Assert.Equal(1, subscribeRequests);
    }
}
