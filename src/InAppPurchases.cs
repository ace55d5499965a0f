using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class StoreItems { //class for define products for purchase
	public string id; //id of product from myket
	public bool isConsumable; //buy once or not
	public int price; //price of the item for logging and analytics
}

[RequireComponent(typeof(AndroidBridge))]
public class InAppPurchases : MonoBehaviour {
	static InAppPurchases _instance;
	public static InAppPurchases Instance { get { return _instance; } } //singleton

	public string base64Key; //base64 string of store public key

	public StoreItems[] items; //store items in array

	public delegate void inAppPurchaseDoneDelegate(int index);
	public Action<int> onDone;
	string correctWaitText;
	inAppPurchaseDoneDelegate doneMethod;
	int index;
	float time;



	void Awake() {
		_instance = this; //set static instance
	}

	void OnDestroy() {
		_instance = null; //remove static instance
	}


    /// <summary>
    /// Trim removes whitespace pasted in with the key. This needs the AndroidBridge instance, which
    /// is set in Awake before any Start runs.
    /// </summary>
    void Start() {
        AndroidBridge.Instance.SetBase64Key(base64Key.Trim());
    }


    public void Buy(int index, Action<int> action = null) {
		Debug.Log("in-app item #" + index + " requested");
		this.index = index;
		// A new Buy replaces the previous callback, so only the latest request is notified.
		onDone = action;
		// Debug builds skip the store and report success at once with the requested index.
		if (Debug.isDebugBuild) {
			if (action != null)
				action(index);
		}
		else
			AndroidBridge.Instance.DoPurchase(items[index].id, items[index].isConsumable);
    }

    IEnumerator DoIAPIn(float wait, int index) {
        yield return new WaitForSeconds(wait);

    }




    public delegate void logged(string log);
	public event logged OnLog;


	public void Log(string s) {
		if(OnLog != null)
			OnLog(s);
	}


	public void InAppPurchaseDone(string id, string token) {
		for (int i = 0; i < items.Length; i++) {
			// Ids are compared case-insensitively and the first match wins. Unknown ids are
			// ignored, and analytics is logged only after the callback.
			if (items[i].id.ToLower() == id.ToLower()) {
				InAppPurchaseDone(i, token);
				GameManager.singleton.ga.BoughtSomething(items[i].price, id);
				return;
			}
		}
	}

	//called on success purchase
	public void InAppPurchaseDone(int index, string token) {
		if (onDone != null)
			onDone(index);
	}


	public void InAppPurchaseFailed(string message) {
	}



}
