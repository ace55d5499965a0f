/*
 * Recreates the Intro level by hand: it loads the level name, points WorldTime and the scripts at
 * the given server URL, then builds the Alraren, GameManager, AndroidBridge, HamrahAval and Canvas
 * objects and wires their fields to each other. AddComponent runs Awake at once, before any field
 * here is set, so scripts can rely on these values only from Start on, which the first
 * Player.Frame calls. Child makes named children whose activeInHierarchy follows the parent, so a
 * shown child of a hidden panel stays unseen until the panel is activated.
 */
using UnityEngine;
using UnityEngine.UI;
using VelmeRel;

// Builds the objects that the Intro level's scene file would hold, with the values its inspector would set.
public static class Scene
{
    public static void Build(string server)
    {
        // This must come first: loading destroys every object whose root was not kept with
        // DontDestroyOnLoad, and doing it later would take the objects made below with it.
        Application.LoadLevel("Intro");
        WorldTime.url = server + "/v2.1/get-time-zone?key=YOUR_API_KEY&format=json&by=zone&zone=Asia/Tehran";

        GameObject alrarenObject = new GameObject("Alraren");
        Alraren alraren = alrarenObject.AddComponent<Alraren>();
        alraren.introText = new string[] {
            "Welcome! Score goals, win matches and climb the league.",
            "Collect keys in missions to open new stadiums.",
            "Register to play every day and get a daily reward."
        };
        alraren.inviteText = "Invite your friends";
        alraren.Tgmissions = new int[] { 3, 5, 10 };
        alraren.url = server + "/";
        alraren.waitOverlay = Child("Wait", alrarenObject, false);

        new GameObject("GameManager").AddComponent<GameManager>();

        GameObject bridge = new GameObject("AndroidBridge");
        bridge.AddComponent<AndroidBridge>();
        InAppPurchases purchases = bridge.AddComponent<InAppPurchases>();
        purchases.base64Key = " MIHNMA0GCSqGSIb3DQEBAQUAA4G7ADCBtwKBrwDStoreKey ";
        // Callers buy by index, so the order matters: index 1 is coins_500, whose price 4000 is
        // what analytics records.
        purchases.items = new StoreItems[] { Item("coins_100", true, 1000), Item("coins_500", true, 4000), Item("no_ads", false, 3000) };

        GameObject hamrahAvalObject = new GameObject("HamrahAval");
        HamrahAval hamrahAval = hamrahAvalObject.AddComponent<HamrahAval>();
        hamrahAval.MainURl = server + "/game/hamrahAval.php";
        hamrahAval.CodePanel = Child("CodePanel", hamrahAvalObject, false);
        hamrahAval.ConfirmText = Child("Code", hamrahAval.CodePanel, true).AddComponent<Text>();
        hamrahAval.PuCodePanel = Child("PuCodePanel", hamrahAvalObject, false);
        hamrahAval.PuConfirmText = Child("PuCode", hamrahAval.PuCodePanel, true).AddComponent<Text>();

        GameObject canvas = new GameObject("Canvas");
        GetPhoneSceneController controller = canvas.AddComponent<GetPhoneSceneController>();
        controller.rootGameObject = canvas;
        controller.tooLong = "{0} digits too many";
        controller.tooShort = "{0} digits missing";
        controller.wrongFormat = "The number must start with 09";
        controller.illegalCharacters = "Digits only, please";
        controller.exitConfirmText = "Quit the game?";
        controller.phoneSectionGameObject = Child("Phone", canvas, true);
        controller.inputfield = Child("Number", controller.phoneSectionGameObject, true).AddComponent<InputField>();

        // Built hidden, like the last-page layout and the message box; each is shown only when a
        // script activates it.
        GameObject intro = Child("Intro", canvas, false);
        IntroWindow introWindow = intro.AddComponent<IntroWindow>();
        introWindow.myGameObject = intro;
        introWindow.controller = controller;
        introWindow.windowAnimator = intro.AddComponent<Animator>();
        introWindow.text = Child("Page", intro, true).AddComponent<Text>();
        introWindow.inviteButtonText = Child("Invite", intro, true).AddComponent<Text>();
        introWindow.otherPagesLayout = Child("NextPage", intro, true);
        introWindow.lastPageLayout = Child("LastPage", intro, false);
        introWindow.normalVersionButton = Child("Register", introWindow.lastPageLayout, false);
        introWindow.limitedTimeVersionButton = Child("Limited", introWindow.lastPageLayout, false);
        controller.introWindow = introWindow;

        GameObject box = Child("MessageBox", canvas, false);
        MessageBox messageBox = box.AddComponent<MessageBox>();
        messageBox.myGameObject = box;
        messageBox.myTransform = box.AddComponent<RectTransform>();
        messageBox.messageText = Child("Message", box, true).AddComponent<Text>();
        messageBox.questionLayout = Child("YesNo", box, false);
        messageBox.messageLayout = Child("Ok", box, false);
        controller.messageBox = messageBox;
    }

    /// <summary>
    /// Children are linked only through parent; setting active to false hides the whole subtree
    /// from Find and from frames.
    /// </summary>
    static GameObject Child(string name, GameObject parent, bool active)
    {
        GameObject child = new GameObject(name);
        child.parent = parent;
        child.SetActive(active);
        return child;
    }

    static StoreItems Item(string id, bool isConsumable, int price)
    {
        StoreItems item = new StoreItems();
        item.id = id;
        item.isConsumable = isConsumable;
        item.price = price;
        return item;
    }
}
