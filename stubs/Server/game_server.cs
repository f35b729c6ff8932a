// Stand-in for the game's web server: a small HTTP server on a loopback port that keeps its wallets
// in memory and answers each path that the scripts in src/ post to, in the formats that they parse.
// It has no bank: a Pix code counts as paid when it is issued.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using QRCoder;

public class game_server
{
    /// <summary>
    /// Reais per dollar.
    /// </summary>
    const decimal rate = 5.25m;
    /// <summary>
    /// US$ of profit per second for each dollar invested.
    /// </summary>
    const decimal profit_per_second = 0.002m;

    class machine
    {
        public int code;
        public byte light_step;
        public string name;
        public byte flag;
    }

    class investment
    {
        public decimal amount;
        public decimal profit;
        public DateTime since;
    }

    class withdrawal
    {
        public int id;
        public decimal usd;
        public string key;
        public string date;
        public byte status;
    }

    class wallet
    {
        public string code;
        public decimal balance;
        public Dictionary<int, investment> machines = new Dictionary<int, investment>();
        public List<withdrawal> withdrawals = new List<withdrawal>();
    }

    // The light steps divide 250, so each light turns at the top of its range.
    static readonly machine[] catalogue =
    {
        new machine { code = 101, light_step = 5, name = "Node Alpha", flag = 0 },
        new machine { code = 102, light_step = 10, name = "Node Beta", flag = 3 },
        new machine { code = 103, light_step = 25, name = "Node Gamma", flag = 6 },
        new machine { code = 104, light_step = 50, name = "Node Delta", flag = 9 },
    };
    static readonly string[] coins = { "BTC", "ETH", "LTC", "XMR" };
    public static readonly string[] status_lines = { "Mining...", "Hashing block", "Share accepted", "Pool connected", "Cooling fans on" };

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, wallet> wallets = new Dictionary<string, wallet>();
    readonly decimal[] prices = { 43120.50m, 2280.10m, 71.35m, 164.20m };
    readonly Random random = new Random();
    int last_id;

    public game_server(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public static int free_port()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void start()
    {
        listener.Start();
        Task.Run(listen);
    }

    public void stop()
    {
        listener.Close();
    }

    /// <summary>
    /// Sets the status of one of a wallet's withdrawals, counted newest first as the screen lists
    /// them: 0 completed, 1 in progress, 2 key failed, 3 key not found.
    /// </summary>
    public void set_status(string password, int row, byte status)
    {
        lock (wallets)
        {
            wallet found = wallets[password];
            found.withdrawals[found.withdrawals.Count - 1 - row].status = status;
        }
    }

    async Task listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            string reply;
            lock (wallets)
            {
                reply = answer(context.Request.Url.AbsolutePath, form);
            }
            byte[] data = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }

    string answer(string path, NameValueCollection form)
    {
        string option = form["option"];
        switch (path)
        {
            case "/CryptoMiningCompaniesPasta/log_createlog.php":
                return log_createlog(option, form);
            case "/CryptoMiningCompaniesPasta/asicnodefucoff.php":
                return option == "1" ? coin_prices() : string.Join("寬", status_lines);
        }
        wallet found;
        wallets.TryGetValue(form["wallet_password"] ?? form["password_wallet"] ?? "", out found);
        if (found == null)
        {
            return "0";
        }
        switch (path)
        {
            case "/api/adicnodestatus.php":
                return wallet_status(found, option);
            case "/CryptoMiningCompaniesPasta/asicnodeuser.php":
                return option == "1" ? collect(found, form["code_asicnode"]) : invest(found, form["code_asicnode"], form["invester_usd_asicnode"]);
            case "/api/cash_in.php":
                return cash_in(found, form["deposit_value"]);
            case "/api/cash_out.php":
                return cash_out(found, option, form);
        }
        return "0";
    }

    static string money(decimal value)
    {
        return value.ToString("F2", CultureInfo.InvariantCulture);
    }

    static bool amount(string text, out decimal value)
    {
        return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0;
    }

    string log_createlog(string option, NameValueCollection form)
    {
        if (option == "1")
        {
            return wallets.ContainsKey(form["password"] ?? "") ? "1" : "0";
        }
        string password = form["wallet_password"] ?? "";
        if (option != "2" || password.Length != 10 || !password.All(char.IsAsciiDigit) || wallets.ContainsKey(password))
        {
            return "0";
        }
        wallets[password] = new wallet { code = "W" + random.Next(10000000, 100000000) };
        return "1";
    }

    string wallet_status(wallet found, string option)
    {
        if (option == "1")
        {
            return "1寬" + found.code + "寬" + money(found.balance);
        }
        List<string> records = new List<string>();
        foreach (machine listed in catalogue)
        {
            investment invested;
            found.machines.TryGetValue(listed.code, out invested);
            if (option == "2")
            {
                records.Add("1寬" + listed.code + "寬" + listed.light_step + "寬" + money(invested == null ? 0 : invested.amount) + "寬" + listed.name + "寬" + listed.flag);
            }
            else if (invested != null)
            {
                accrue(invested);
                records.Add("1寬" + listed.code + "寬" + money(invested.profit));
            }
        }
        return string.Join("度", records);
    }

    // Profit grows with the time since the investment or the last collection.
    static void accrue(investment invested)
    {
        DateTime now = DateTime.UtcNow;
        invested.profit += invested.amount * profit_per_second * (decimal)(now - invested.since).TotalSeconds;
        invested.since = now;
    }

    string collect(wallet found, string code)
    {
        investment invested;
        if (!int.TryParse(code, out int number) || !found.machines.TryGetValue(number, out invested))
        {
            return "Nothing to collect from this machine.";
        }
        accrue(invested);
        decimal gain = Math.Round(invested.profit, 2);
        found.balance += gain;
        invested.profit = 0;
        return "US$" + money(gain) + " collected. Balance: US$" + money(found.balance);
    }

    string invest(wallet found, string code, string usd)
    {
        machine listed = catalogue.FirstOrDefault(m => m.code.ToString() == code);
        decimal value;
        if (listed == null)
        {
            return "Unknown machine; nothing was debited.";
        }
        if (!amount(usd, out value))
        {
            return "Invalid amount; nothing was debited.";
        }
        if (value > found.balance)
        {
            return "Insufficient balance (US$" + money(found.balance) + "); nothing was debited.";
        }
        investment invested;
        if (found.machines.TryGetValue(listed.code, out invested))
        {
            accrue(invested);
        }
        else
        {
            invested = new investment { since = DateTime.UtcNow };
            found.machines[listed.code] = invested;
        }
        invested.amount += value;
        found.balance -= value;
        return "Invested in " + listed.name + ". Balance: US$" + money(found.balance);
    }

    // Each price moves by a small random step, up or down, at every request.
    string coin_prices()
    {
        List<string> records = new List<string>();
        for (int i = 0; i < prices.Length; i++)
        {
            prices[i] = Math.Round(prices[i] * (1 + (random.Next(0, 2) == 0 ? -1 : 1) * random.Next(1, 20) / 1000m), 2);
            records.Add(money(prices[i]) + "寬" + coins[i] + " US$" + money(prices[i]));
        }
        records.Add(rate.ToString(CultureInfo.InvariantCulture));
        return string.Join("度", records);
    }

    string cash_in(wallet found, string deposit_value)
    {
        int reais;
        if (!int.TryParse(deposit_value, out reais) || reais <= 0)
        {
            return "0";
        }
        string pix_code = "PIX:" + found.code + ":BRL" + reais + ".00:" + (++last_id);
        byte[] png = PngByteQRCodeHelper.GetQRCode(pix_code, QRCodeGenerator.ECCLevel.M, 4);
        found.balance += Math.Round(reais / rate, 2);
        return Convert.ToBase64String(png) + "寬" + pix_code;
    }

    string cash_out(wallet found, string option, NameValueCollection form)
    {
        if (option == "1")
        {
            decimal value;
            if (!amount(form["valor_escolhido"], out value) || value > found.balance)
            {
                return "0";
            }
            found.balance -= value;
            found.withdrawals.Add(new withdrawal { id = ++last_id, usd = value, key = form["chave_pix_wallet"], date = DateTime.Now.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture), status = 1 });
            return "1";
        }
        if (option == "2")
        {
            withdrawal open = found.withdrawals.LastOrDefault(w => w.status == 1);
            if (open == null)
            {
                return "0";
            }
            found.withdrawals.Remove(open);
            found.balance += open.usd;
            return "1";
        }
        if (found.withdrawals.Count == 0)
        {
            return "0";
        }
        List<string> records = new List<string>();
        for (int i = found.withdrawals.Count - 1; i >= 0 && records.Count < 3; i--)
        {
            withdrawal listed = found.withdrawals[i];
            records.Add(listed.id + "寬" + money(listed.usd * rate) + "寬" + listed.key + "寬" + listed.date + "寬" + listed.status);
        }
        while (records.Count < 3)
        {
            records.Add("");
        }
        return string.Join("度", records);
    }
}
