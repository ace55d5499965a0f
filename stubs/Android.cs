// Stand-in for Unity's bridge to the Android plug-ins: there is no Android device here. Each static call is logged
// with its class, method and arguments, which is what the device's plug-in would receive. The app store's purchase
// activity always answers unpaid, through UnitySendMessage to the object named "AndroidBridge".
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log(className + "." + methodName + "(" + string.Join(", ", args) + ")");
            if (className == "com.bazaar.purchase.BuyActivity" && methodName == "OpenActivityForPurchase")
                GameObject.Find("AndroidBridge").SendMessage("PurhcaseFailed", "unpaid: the store stand-in sells nothing");
        }
    }
}
