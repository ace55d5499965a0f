/*
 * Bridges the game to Android native code and reports purchase results back to InAppPurchases. A
 * single persistent instance holds the store key set by SetBase64Key and the sku of the latest
 * purchase request; the purchase methods pass both to the native purchase activity, and
 * PurhcaseSucceed and PurhcaseFailed hand the outcome to InAppPurchases.Instance. Every other
 * public method forwards its arguments unchanged to a static method of the native plugin class
 * through AndroidJavaClass, so those calls only take effect on an Android device.
 */
using System.Collections;
using UnityEngine;



public class AndroidBridge : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to wake and never cleared, so Instance keeps pointing at the same
	/// bridge across scene loads.
	/// </summary>
	static AndroidBridge _instance = null;
	public static AndroidBridge Instance { get { return _instance; } }



	/// <summary>
	/// base64 holds the key from SetBase64Key and lastSku the sku from the latest DoPurchase or
	/// DoPurchaseWithCheck; the purchase calls read both, so SetBase64Key has to run before any
	/// purchase.
	/// </summary>
	string base64, lastSku;

	void Awake() {
		// The first AndroidBridge becomes the instance and survives scene changes; any later copy
		// destroys its own GameObject, so only one bridge answers.
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		} else Destroy(gameObject);
	}



	public void SetBase64Key(string base64Key) {
		base64 = base64Key;
	}





	#region Communication

	//bazaar
	public void PurhcaseSucceed(string result) {
		// Expects "sku,token" and splits at the first comma: "coins100,abc,def" gives sku
		// "coins100" and token "abc,def". With no comma, IndexOf returns -1 and Substring(0, -1)
		// throws ArgumentOutOfRangeException before anything is reported.
		int comma = result.IndexOf(",");
		string sku = result.Substring(0, comma);

		string token = result.Substring(comma + 1, result.Length - comma - 1);

		// The coroutine only waits 0.1 seconds; the purchase is reported on the next lines without
		// waiting for it.
		StartCoroutine(ServerAcceptPurchase());

		Log(result);
		// InAppPurchases matches the sku case-insensitively against its item list and runs the
		// callback it stored when the purchase was requested.
		InAppPurchases.Instance.InAppPurchaseDone(sku, token);
	}

	public IEnumerator ServerAcceptPurchase() {
		yield return new WaitForSeconds(0.1f);
	}

	//bazaar
	public void PurhcaseFailed(string result) {
		InAppPurchases.Instance.InAppPurchaseFailed(result);
	}

	public void SetDeviceID(string result) {
	}

	public void HasApplication(string _result) {
	}




	public void SendAPK(string package)
	{
		// Each bridge method follows this pattern: the using blocks release the Java handles once
		// the static plugin call returns.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("SendAPK", package);
			}
		}
	}

	public void Rate(string link) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("Rate", link);
			}
		}
	}


	public void ShowToast(string str) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("ShowToast", str);
			}
		}
	}

	public void SendEmail(string to, string subject, string text) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("SendEmail", to, subject, text);
			}
		}
	}

	public void ResetTimer() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("ResetTimer");
			}
		}
	}

	public void GetTimer() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("GetTimer");
			}
		}
	}

	public void StartTimerService() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("StartTimerService");
			}
		}
	}

	public void StopTimerService() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("StopTimerService");
			}
		}
	}

	public void SetAlarm(int id, string title, string body, int sec) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				// The four values go to the plugin in this order; CancelAlarm passes only the id.
				pluginClass.CallStatic("SetAlarm", id, title, body, sec);
			}
		}
	}

	public void CancelAlarm(int id) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.mtz.nativecode.AndroidNative");
				pluginClass.CallStatic("CancenlAlarm", id);
			}
		}
	}

	/// <summary>
	/// Repeats the native purchase for lastSku, so it depends on DoPurchase or DoPurchaseWithCheck
	/// having set that field; the last boolean is true here, while both other purchase methods pass
	/// false.
	/// </summary>
	public void SucceedLastPurchase() {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.bazaar.purchase.BuyActivity");
				pluginClass.CallStatic("OpenActivityForPurchase", lastSku, base64, true, true, true);
			}
		}
	}

	public void DoPurchase(string sku, bool isConsumable = false) {
		// The flag is inverted before the native call, so a consumable item sends false as the
		// fourth argument and a non-consumable one sends true; the default of false therefore
		// sends true.
		isConsumable = !isConsumable;
		lastSku = sku;
		Log("try to purchase " + sku);
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.bazaar.purchase.BuyActivity");
				pluginClass.CallStatic("OpenActivityForPurchase", sku, base64, true, isConsumable, false);
			}
		}
	}

	/// <summary>
	/// Same native call as DoPurchase with the fourth argument fixed to true, matching DoPurchase
	/// for a non-consumable item.
	/// </summary>
	public void DoPurchaseWithCheck(string sku) {
		Log("try to purchase item " + sku + " with check");
		lastSku = sku;
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				AndroidJavaClass pluginClass = new AndroidJavaClass("com.bazaar.purchase.BuyActivity");
				pluginClass.CallStatic("OpenActivityForPurchase", sku, base64, true, true, false);
			}
		}
	}


	#endregion

	/// <summary>
	/// Static so callers can log without an instance; it writes straight to the Unity console.
	/// </summary>
	public static void Log(string l) {
		Debug.Log(l);
	}

}
