// Stand-in for the three servers that the code calls and that are not here: the game's own server, the operator's
// subscription and billing gateway (hamrahAval.php) and the world-time API. One HTTP listener on 127.0.0.1 with its
// state in memory; each answer is computed from the request and that state, in the layout that the client reads.
// Billing answers unpaid unless a test marks a phone or a store token as paying.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class Servers : IDisposable
{
    class Phone
    {
        public bool paying, subscribed, kelidGiven;
        public int tokens;
        public string code, codeId;
    }

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Phone> phones = new Dictionary<string, Phone>();
    readonly HashSet<string> soldTokens = new HashSet<string>();
    readonly Random random = new Random();
    int lastId = 4820;
    public readonly string Url;
    // The time API's date; the time in Tehran now when unset.
    public DateTime? Date;

    public Servers()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Pay(string phone) { lock (phones) For(phone).paying = true; }
    public void Sell(string token) { lock (phones) soldTokens.Add(token); }
    public void SetTokens(string phone, int tokens) { lock (phones) For(phone).tokens = tokens; }
    // The last code sent by SMS to the phone.
    public string Code(string phone) { lock (phones) return For(phone).code; }

    public void Dispose()
    {
        listener.Close();
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            string answer;
            lock (phones) answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    // One phone is one entry, as 09... (the gateway) or 98... (the game's server).
    Phone For(string number)
    {
        string key = number == null ? "" : number.StartsWith("98") ? "0" + number.Substring(2) : number;
        Phone phone;
        if (!phones.TryGetValue(key, out phone)) phones[key] = phone = new Phone();
        return phone;
    }

    string Answer(string path, NameValueCollection q)
    {
        if (path.EndsWith("/get-time-zone"))
        {
            DateTime time = Date ?? DateTime.UtcNow.AddHours(3.5);
            return "{\"status\":\"OK\",\"zoneName\":\"Asia/Tehran\",\"formatted\":\"" + time.ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
        }
        if (path.EndsWith(":cancel"))
        {
            string token = path.Substring(path.LastIndexOf('/') + 1).Replace(":cancel", "");
            if (soldTokens.Remove(token)) return "{\"status\": \"cancelled\"}";
            return "{\"error\": {\"code\": 404, \"message\": \"no such subscription\"}}";
        }
        Phone phone = For(q["phone"]);
        if (path.EndsWith("hamrahAval.php")) return Gateway(q["action"], phone, q);
        if (path.EndsWith("irancell.php")) return "{\"subscribed\": \"" + (phone.subscribed ? "true" : "false") + "\"}";
        switch (q["action"])
        {
            case "status":
                return "{\"status\": \"get_balance_accepted\", \"data\": " + phone.tokens + ", \"message\": \"ok\"}";
            case "purchase":
                if (phone.tokens < 1) return "{\"error\": true, \"message\": \"not enough tokens\"}";
                phone.tokens--;
                return "{\"error\": false, \"data\": " + phone.tokens + "}";
            case "kelid":
                bool first = !phone.kelidGiven;
                phone.kelidGiven = true;
                return "{\"status\": 200, \"data\": " + (first ? "true" : "false") + "}";
        }
        return "{\"error\": \"unknown action\"}";
    }

    string Gateway(string action, Phone phone, NameValueCollection q)
    {
        switch (action)
        {
            case "subscribe":
                SendCode(phone, q["phone"]);
                return "{\"Status\": 200, \"Id\": " + phone.codeId + ", \"Message\": \"code sent\"}";
            case "confirm":
                if (!UseCode(phone, q["code"], q["opt_id"])) return "{\"Status\": 500, \"Message\": \"wrong code\"}";
                phone.subscribed = phone.paying;
                return "{\"Status\": 200, \"Subscribed\": \"" + (phone.paying ? "True" : "False") + "\"}";
            case "unsubscribe":
                if (!phone.subscribed) return "{\"Status\": 404, \"Message\": \"not subscribed\"}";
                phone.subscribed = false;
                return "{\"Status\": 200, \"Message\": \"unsubscribed\"}";
            case "status":
                return "{\"Status\": 200, \"Subscribed\": " + (phone.subscribed ? "True" : "False") + ", \"Message\": \"ok\"}";
            case "purchase":
                SendCode(phone, q["phone"]);
                return "{\"id\": \"" + phone.codeId + "\"}";
            case "puconfirm":
                if (!UseCode(phone, q["code"], q["id"])) return "{\"status\": \"rejected\", \"message\": \"wrong code\"}";
                return "{\"status\": \"waiting\", \"message\": \"confirmed\"}";
            case "consume":
                return "{\"status\": \"" + (phone.paying ? "consumed" : "unpaid") + "\"}";
        }
        return "{\"Status\": 404, \"Message\": \"unknown action\"}";
    }

    // The code sent last, with its id, is right once.
    bool UseCode(Phone phone, string code, string id)
    {
        if (phone.code == null || code != phone.code || id != phone.codeId) return false;
        phone.code = null;
        return true;
    }

    // Makes a one-time code, not the last one again, and sends it by SMS.
    void SendCode(Phone phone, string number)
    {
        string last = phone.code;
        do phone.code = random.Next(1000, 10000).ToString();
        while (phone.code == last);
        phone.codeId = (++lastId).ToString();
        Console.WriteLine("SMS to " + number + ": " + phone.code);
    }
}
