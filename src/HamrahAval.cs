/*
 * Runs phone-number subscription and purchase flows against one HTTP endpoint, choosing the
 * operation with an action query parameter. Subscribe and Purchase send the first request, keep
 * the raw reply in ReturnMessage, open a code panel and store the caller's callbacks in
 * OndoneConfrim and PuError. The player's code is then sent by Confirmation or PuConfirmation,
 * started from ConfirmCode or ConfirmPUCode; both cut an id out of ReturnMessage, so they must
 * follow a successful Subscribe or Purchase. Replies are read at fixed character offsets from key
 * names, so they depend on the exact spacing and quoting of the server text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using VelmeRel;

public class HamrahAval : MonoBehaviour {

    public GameObject CodePanel, PuCodePanel;
    public Text ConfirmText,PuConfirmText;
    public string ReturnMessage;
    public string PhoneNumber = "09000000000";

    public string MainURl = "http://vas.example/game/hamrahAval.php";
    public string Confirmurl = String.Empty;
    public string Subscribeurl = string.Empty;
    public string UnSubscribeurl = string.Empty;
    public string Statusurl = string.Empty;
    public string Purchaseurl = string.Empty;
    public string Consumeurl = string.Empty;
    /// <summary>
    /// Static and filled in Start, so the entries stay null until a HamrahAval has started.
    /// </summary>
    public static string[] SkuCodes = new string[6];

    // Use this for initialization
    void Start() {
        SkuCodes[0] = "HUBMT1000CHUBMOTOR";
        SkuCodes[1] = "HUBMT2000CHUBMOTOR";
        SkuCodes[2] = "HUBMT5000CHUBMOTOR";
        SkuCodes[3] = "HUBMT10000CHUBMOTOR";
        SkuCodes[4] = "HUBMT20000CHUBMOTOR";
        SkuCodes[5] = "HUBMT2000CHUBMOTOR";
    }
    /// <summary>
    /// The coroutines assign these with =, which replaces any earlier handler; Confirmation,
    /// PuConfirmation and PuConsume invoke them directly, so they must hold a handler before those
    /// run.
    /// </summary>
    public event Action<bool> OndoneConfrim;
    public event Action<string> PuError;

    public void Subscribe(string phonenumber,Action<bool> done, Action<string> err) {
        Subscribeurl = MainURl + "?action=subscribe&phone=" + phonenumber;
        // Kept because ResendCode and both confirmation requests build their URLs from it.
        PhoneNumber = phonenumber;
        StartCoroutine(IESubscribe(done,err));
    }

    public void ConfirmCode() {
        // Started by name, so renaming Confirmation breaks this call without a compile error.
        StartCoroutine("Confirmation");
    }

    public void ConfirmPUCode()
    {
        // Also started by name; PuConfirmation must keep that name.
        StartCoroutine("PuConfirmation");
    }

    public void UnSubscribe(string phonenumber,Action done,Action<string> error) {
        UnSubscribeurl = MainURl + "?action=unsubscribe&phone=" + phonenumber;
        StartCoroutine(IEUnSubscribe(done,error));
    }
    
    public void GetStatus(string phonenumber, Action<bool> done) {
        Statusurl = MainURl + "?action=status&phone=" + phonenumber;
        StartCoroutine(Status(done));
    }


    public void Purchase(string phonenumber,string item, Action<bool> done, Action<string> error)
    {
        PhoneNumber = phonenumber;
        // Both URLs are rebuilt on every call, so the sku and id that IEPurchase and PuConsume
        // append always start from the bare base.
        Purchaseurl = MainURl + "?action=purchase&phone=" + phonenumber;
        Consumeurl = MainURl + "?action=consume&phone=" + phonenumber;
        StartCoroutine(IEPurchase(item, done, error));
    }

    public void ResendCode() {
        // Repeats Subscribe with the stored number and the handlers the two events already hold.
        Subscribe(PhoneNumber, OndoneConfrim, PuError);
    }
    /// <summary>
    /// Show Panel for Pin Code
    /// </summary>
    public void ShowConfirmpanel() {
        CodePanel.SetActive(true);
        ConfirmText.text = string.Empty;
        Debug.Log("showing confirm Panel");
    }

    public void ShowPuConfirmpanel()
    {
        PuCodePanel.SetActive(true);
        PuConfirmText.text = string.Empty;
        Debug.Log("showing confirm Panel");
    }

    public void ClosConfirmPanel() {
        CodePanel.SetActive(false);
    }
    public void ClosPuConfirmPanel()
    {
        PuCodePanel.SetActive(false);
    }
   
    IEnumerator IESubscribe(Action<bool> done, Action<string> error) {

        using (WWW www = new WWW(Subscribeurl)) {
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                ReturnMessage = www.text;
                Debug.Log(ReturnMessage);
                if (!string.IsNullOrEmpty(ReturnMessage)) {
                    ShowConfirmpanel();
                    // Only a non-empty reply keeps done for Confirmation; on the other paths done
                    // and error are called at once.
                    OndoneConfrim = done;
                }
                else {
                    done(false);
                    error(string.Empty);
                }
            }
            else {
                Debug.Log("Error : ");
                Debug.Log(www.error);
                done(false);
                error(www.error);
            }
        }
    }
    IEnumerator IEPurchase(string item, Action<bool> done, Action<string> error)
    {
        Purchaseurl = Purchaseurl + "&sku=" + item;
        using (WWW www = new WWW(Purchaseurl))
        {
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                ReturnMessage = www.text;
                Debug.Log(ReturnMessage);
                if (!string.IsNullOrEmpty(ReturnMessage))
                {
                    ShowPuConfirmpanel();
                    OndoneConfrim = done;
                    // Unlike the subscribe path, the error handler is stored too, since
                    // PuConfirmation and PuConsume report through PuError.
                    PuError = error;
                }
                else
                {
                    done(false);
                    error("404 Page Not Found");
                }
            }
            else
            {
                Debug.Log("Error : ");
                Debug.Log(www.error);
                done(false);
                error(www.error);
            }
        }
    }

    IEnumerator IEUnSubscribe(Action done,Action<string> error) {
        
        using (WWW www = new WWW(UnSubscribeurl)) {
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                string answer = www.text.ToLower();
                Debug.Log(answer);
                // Any reply without "404" counts as success: the store registration flag is
                // cleared and the intro shown again during the free period. A reply containing
                // "404" calls neither done nor error.
                if (answer.IndexOf("404") == -1) {
                    Alraren.IsRegisteredViaStore = false;
                    if (Alraren.Instance.IsFreeFor48Hours) Alraren.ShowIntro();
                    done();
                }
            }
            else {
                error(www.error);
                Debug.Log("Error : ");
                Debug.Log(www.error);
            }
        }
    }

    IEnumerator Status(Action<bool> done) {
        using (WWW www = new WWW(Statusurl)) {
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                ReturnMessage = www.text;
                Debug.Log(Statusurl);
                Debug.Log(ReturnMessage);
                // For a reply containing "Subscribed": True, the colon index plus 2 skips colon
                // and space and the next 4 characters are compared with "True". If "Subscribed" is
                // missing, IndexOf gives -1 and IndexOf(":", -1) throws.
                int pos = ReturnMessage.IndexOf("Subscribed");
                pos = ReturnMessage.IndexOf(":", pos) + 2;
                String result = ReturnMessage.Substring(pos, 4);
                if (result == "True") {
                    done(true);
                }
                else {
                    done(false);
                }
            }
            else {
                done(false);
                Debug.Log("Error : ");
                Debug.Log(www.error);
            }
        }
    }
    IEnumerator PuConsume(string id, Action<bool> done)
    {
        Consumeurl = Consumeurl + "&id=" + id;
        using (WWW www = new WWW(Consumeurl))
        {
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                ReturnMessage = www.text;
                Debug.Log(ReturnMessage);
                if (!string.IsNullOrEmpty(ReturnMessage))
                {
                    // Adding 10 skips status, the closing quote, colon, space and opening quote,
                    // and the end stops one before the brace: for "status": "consumed"} the result
                    // is consumed.
                    int pos = ReturnMessage.IndexOf("status") + 10;
                    int pos1 = ReturnMessage.IndexOf("}", pos) - 1;
                    String result = ReturnMessage.Substring(pos, pos1 - pos);
                    Debug.Log(result);
                    if (result == "consumed")
                    {
                        Debug.Log("Confirmed");
                        done(true);
                    }
                    else
                    {
                        done(false);
                        Debug.Log("NotConfirmed");
                    }
                }
                else
                {
                    Debug.Log("404 Error");
                    // Reports through PuError, so it relies on IEPurchase having stored a handler.
                    PuError("404 Error Page Not Found");
                    done(false);
                }
            }
            else
            {
                Debug.Log("Error : ");
                Debug.Log(www.error);
                done(false);
                PuError(www.error);
            }
        }
    }
    IEnumerator PuConfirmation()
    {
        // Adding 6 skips id, quote, colon, space and opening quote, and the end stops one before
        // the next brace; the first case-sensitive "id" in the purchase reply is the one used.
        int pos = ReturnMessage.IndexOf("id") + 6;
        int pos1 = ReturnMessage.IndexOf("}", pos) - 1;
        string id = ReturnMessage.Substring(pos, pos1 - pos);
        string confirmcode = PuConfirmText.text;
        Confirmurl = MainURl + "?action=puconfirm&phone=" + PhoneNumber + "&code=" + confirmcode + "&id=" + id;
        Debug.Log(Confirmurl);
        using (WWW www = new WWW(Confirmurl))
        {
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                ReturnMessage = www.text;
                Debug.Log(ReturnMessage);
                // For "status": "waiting", the result is waiting; only that value moves on to the
                // consume step, which reports the final outcome through OndoneConfrim. Any other
                // status counts as a wrong code.
                int pos0 = ReturnMessage.IndexOf("status") + 10;
                int pos2 = ReturnMessage.IndexOf(",", pos0) - 1;
                String result = ReturnMessage.Substring(pos0, pos2 - pos0);
                if (result == "waiting")
                {
                    PuCodePanel.SetActive(false);
                    StartCoroutine(PuConsume(id, OndoneConfrim));
                }
                else
                {
                    OndoneConfrim(false);
                    PuError("Code is wrong");
                }
            }
            else
            {
                OndoneConfrim(false);
                PuError(www.error);
                Debug.Log(www.error);
            }
            
        }
    }

    IEnumerator Confirmation()
     {     
        // Adding 5 skips Id, quote, colon and space and reads up to the next comma: for "Id": 42,
        // the id is 42. This needs a comma after the Id value in the Subscribe reply.
        int pos = ReturnMessage.IndexOf("Id") + 5;
        int pos1 = ReturnMessage.IndexOf(",", pos);
        string optid = ReturnMessage.Substring(pos, pos1 - pos);
        string confirmcode = ConfirmText.text;
        Confirmurl = MainURl + "?action=confirm&phone=" + PhoneNumber + "&code=" + confirmcode + "&opt_id=" + optid;
        Debug.Log(Confirmurl);
        using (WWW www = new WWW(Confirmurl)) {
            yield return www;
            if (string.IsNullOrEmpty(www.error)) {
                string answer = www.text;
                Debug.Log(answer);
                pos = answer.IndexOf("Status");
                pos = answer.IndexOf(":", pos) + 2;
                string result = answer.Substring(pos, 3);
                // A status of 500 hides the panel and subscribes again with the same number and
                // handlers, which reopens the code panel if that request gets a non-empty reply.
                if (result =="500")
                {
                    CodePanel.SetActive(false);
                    Subscribe(PhoneNumber, OndoneConfrim,PuError);
                }
                else { 
                
                    pos = answer.IndexOf("Subscribed");
                    // Here the offset is 3, skipping colon, space and an opening quote, so
                    // "Subscribed": "True" yields True.
                    pos = answer.IndexOf(":", pos) + 3;
                    result = answer.Substring(pos, 4);
                    if (result == "True") {
                        Debug.Log("Confirmed");
                        CodePanel.SetActive(false);
                        OndoneConfrim(true);
                    }
                    else {
                        Debug.Log("Not Succesfull");
                        OndoneConfrim(false);
                    }
                }
            }
            else {
                // On a network failure only the done handler is told; PuError is not called on
                // this path.
                Debug.Log("Unconfirmed ");
                OndoneConfrim(false);
                Debug.Log(www.error);
            }
        }
    }



}
