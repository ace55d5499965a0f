// Stand-in for the analytics service that the game reports purchases to: not rebuilt, it logs each purchase.
public class GameAnalytics
{
    public void BoughtSomething(int price, string id)
    {
        UnityEngine.Debug.Log("analytics: bought " + id + " for " + price);
    }
}
