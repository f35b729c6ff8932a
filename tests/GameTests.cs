/*
 * Drives the game's scripts by typing text lines into a Scene, backed by a local game_server, and
 * checks the text the scene prints back. xUnit builds a new instance for each test, so the
 * constructor starts a server on a free port and points WEB_BASE_URL at it before the Scene is
 * built, and Dispose stops it. play feeds lines to the scene and joins their output, and shown
 * picks the last quoted text printed for one object. offline repoints the URL at a port with no
 * listener to reach the connection-error paths. Later steps in a test rely on the wallet and
 * screens that earlier steps built.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The scripts keep static state, so the tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    /// <summary>
    /// Ten digits, the length the server accepts; also the key set_status uses to find this
    /// wallet's withdrawals.
    /// </summary>
    const string password = "1234567890";
    const string password_error = "This password has some kind of error.";
    const string connection_error = "An unexpected error occurred when trying to connect to the server. Please try again later.";
    /// <summary>
    /// Matched against "colour" lines: green is expected on every price once the wallet opens, red
    /// exactly when a price fell.
    /// </summary>
    const string green = "RGBA(150, 250, 130, 255)";
    const string red = "RGBA(250, 150, 130, 255)";

    readonly game_server server;
    /// <summary>
    /// Not readonly: tests swap in a new Scene to start with no wallet, while the same server keeps
    /// the wallets already registered.
    /// </summary>
    Scene scene;

    public GameTests()
    {
        int port = game_server.free_port();
        server = new game_server(port);
        server.start();
        // offline sets this again mid-test, and the checks after it expect requests to use the new
        // value, even from a scene already built.
        Environment.SetEnvironmentVariable("WEB_BASE_URL", "http://127.0.0.1:" + port);
        scene = new Scene();
    }

    public void Dispose()
    {
        server.stop();
    }

    /// <summary>
    /// Splits on '\n' only, so a leading or trailing newline plays an empty line too; each line's
    /// output is appended in order.
    /// </summary>
    string play(string lines)
    {
        string output = "";
        foreach (string line in lines.Split('\n'))
        {
            output += scene.play_line(line);
        }
        return output;
    }

    string create_wallet(string typed)
    {
        // Types the same text into both password fields, then confirms.
        return play("log_createlog void_password_wallet_original " + typed + "\nlog_createlog void_password_wallet_paralel " + typed + "\nlog_createlog confirm_enter_create_log");
    }

    // Points the requests at a port where no server listens.
    static void offline()
    {
        Environment.SetEnvironmentVariable("WEB_BASE_URL", "http://127.0.0.1:" + game_server.free_port());
    }

    // The last text that the output shows for an object, or null.
    static string shown(string output, string name)
    {
        // Multiline makes ^ and $ match at each line, and . stops at line ends; Escape keeps
        // brackets in names like crypto_text[0] literal. With usd_wallet: "0.00" printed and later
        // usd_wallet: "10.95", the result is "10.95".
        MatchCollection found = Regex.Matches(output, "^" + Regex.Escape(name) + ": \"(.*)\"$", RegexOptions.Multiline);
        // Null means the object printed no text at all, which several checks rely on.
        return found.Count == 0 ? null : found[found.Count - 1].Groups[1].Value;
    }

    // A wallet with US$20.95: the deposit screen's first code pays R$10, the second R$100.
    string wallet_with_money()
    {
        // The tests check balances from that 20.95: investing 10 leaves 10.95, withdrawing 2
        // leaves 18.95, and cancelling restores 20.95.
        return create_wallet(password) + play("deposit SetActive True\nDeposit inpult_cash 100\nDeposit update_qr_code");
    }

    [Fact]
    public void tester_simulates_ten_rounds()
    {
        Engine.clear();
        // Engine.clear runs before the component is added, and a single 0.02 s frame must finish
        // all ten rounds.
        object simulation = new GameObject("tester").AddComponent(typeof(tester));
        Engine.frame(0.02f);

        // Reads private int fields of the component by reflection; a renamed field makes GetField
        // return null and the test throws.
        Func<string, int> result = name => (int)simulation.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(simulation);
        int won = result("ganhou");
        int lost = result("perdeu");
        Assert.Equal(10, won + lost);
        // With 6 won and 4 lost, the total must lie between 8 and 188.
        Assert.InRange(result("valor_total_global"), 2 * won - lost, 32 * won - lost);
    }

    [Fact]
    public void create_wallet_opens_the_main_screen_and_refuses_bad_passwords()
    {
        string output = play("log_createlog void_password_wallet_original 1111111111\nlog_createlog void_password_wallet_paralel 2222222222\nlog_createlog confirm_enter_create_log");
        Assert.Contains(password_error, output);
        Assert.DoesNotContain("main: active True", output);

        // Retyping only the second field to match the first is enough; the first entry is kept.
        output = play("log_createlog void_password_wallet_paralel 1111111111\nlog_createlog confirm_enter_create_log");
        Assert.Contains("login: active False", output);
        Assert.Contains("main: active True", output);

        // Taken, and not 10 digits: the server refuses both.
        foreach (string refused in new[] { "1111111111", "123456789" })
        {
            // A fresh scene, so the main screen already opened cannot satisfy the check;
            // 1111111111 stays registered on the server.
            scene = new Scene();
            output = create_wallet(refused);
            Assert.Contains(password_error, output);
            Assert.DoesNotContain("main: active True", output);
        }
        // The entries that differed made no wallet.
        output = play("log_createlog write_password 2222222222\nlog_createlog confirm_enter_log");
        Assert.Contains("This password does not represent any registered wallet", output);
    }

    [Fact]
    public void log_in_opens_a_wallet_and_refuses_unknown_passwords()
    {
        create_wallet(password);
        scene = new Scene();
        string output = play("log_createlog write_password " + password + "\nlog_createlog confirm_enter_log");
        Assert.Contains("login: active False", output);
        Assert.Contains("main: active True", output);
        Assert.NotNull(shown(output, "code_wallet"));

        scene = new Scene();
        output = play("log_createlog write_password 9999999999\nlog_createlog confirm_enter_log");
        Assert.Contains("This password does not represent any registered wallet. Try another password or register a wallet.", output);
        Assert.DoesNotContain("main: active True", output);

        offline();
        scene = new Scene();
        output = play("log_createlog write_password " + password + "\nlog_createlog confirm_enter_log");
        Assert.Contains("An unexpected error occurred when trying to connect to the server.", output);
    }

    [Fact]
    public void prices_turn_red_when_they_fall_and_status_lines_show()
    {
        string first = create_wallet(password);
        float[] before = new float[4];
        for (int i = 0; i < 4; i++)
        {
            Assert.Contains("crypto_text[" + i + "]: colour " + green, first);
            // Parses the text after "US$" with the invariant culture, so '.' is the decimal point
            // on any machine.
            before[i] = float.Parse(shown(first, "crypto_text[" + i + "]").Split("US$")[1], CultureInfo.InvariantCulture);
        }
        Assert.Contains("convert_real_time: \"U$D2=>R$10.50\"", play("withdraw SetActive True\ncash_out string_insert_value 2"));

        // Waits long enough for prices to change, then compares each with its opening value.
        string later = play("wait 80");
        for (int i = 0; i < 4; i++)
        {
            float after = float.Parse(shown(later, "crypto_text[" + i + "]").Split("US$")[1], CultureInfo.InvariantCulture);
            bool red_shown = later.Contains("crypto_text[" + i + "]: colour " + red);
            // Unchanged or risen prices must not show red.
            Assert.Equal(after < before[i], red_shown);
        }
        string status = shown(later, "status_asicnode[0]");
        Assert.Contains(status, game_server.status_lines);
    }

    [Fact]
    public void machine_panel_shows_the_wallet_and_its_machines()
    {
        string output = create_wallet(password);
        Assert.Matches("^W[0-9]{8}$", shown(output, "code_wallet"));
        Assert.Equal("0.00", shown(output, "usd_wallet"));
        Assert.Equal("Node Beta", shown(output, "name_mining[1]"));
        Assert.Equal("ASIC&Node: US$0.00", shown(output, "usd_mining[1]"));
        Assert.Contains("rawimage_flag[1]: texture texture_2d_flag[3] 64x64", output);
        Assert.DoesNotContain("asicnode_button[1]: active True", output);

        // Funds the wallet, invests 10 in machine 1 and files a 0.5 withdrawal, so the refresh has
        // a machine and a withdrawal row to show.
        play("deposit SetActive True\nDeposit inpult_cash 100\nDeposit update_qr_code\nasicnode_user string_value_usd1 10\nasicnode_user invester_value 1\nwithdraw SetActive True\ncash_out string_insert_value 0.5\ncash_out string_key_pix key-123456\ncash_out confirm_create_peding\nwait 1");
        // Arguments are the wallet password, the withdrawal row and a status code; code 0 shows as
        // completed.
        server.set_status(password, 0, 0);
        output = play("asicsnode_information update_all_information");
        Assert.Contains("asicnode_button[1]: active True", output);
        Assert.StartsWith("+US$", shown(output, "asicnode_lucro[1]"));
        // Machine 0 had no investment, so no profit text is printed for it.
        Assert.Null(shown(output, "asicnode_lucro[0]"));
        Assert.Equal("Saque concluído!", shown(output, "peding_pix_status[0]"));
    }

    [Fact]
    public void invest_debits_the_balance_unless_it_is_too_small()
    {
        wallet_with_money();
        string output = play("asicnode_user string_value_usd0 10\nasicnode_user invester_value 0");
        Assert.Contains("US$10 was debited from your wallet.\nInvested in Node Alpha. Balance: US$10.95", output);
        Assert.Equal("10.95", shown(output, "usd_wallet"));
        Assert.Equal("ASIC&Node: US$10.00", shown(output, "usd_mining[0]"));

        output = play("asicnode_user string_value_usd2 50\nasicnode_user invester_value 2");
        // Both messages appear, but neither the balance nor machine 2's total is printed again, so
        // shown returns null for them.
        Assert.Contains("US$50 was debited from your wallet.\nInsufficient balance", output);
        Assert.Null(shown(output, "usd_wallet"));
        Assert.Null(shown(output, "usd_mining[2]"));

        offline();
        Assert.Equal(connection_error, shown(play("asicnode_user invester_value 0"), "information_text"));
    }

    [Fact]
    public void collect_moves_the_profit_into_the_balance()
    {
        wallet_with_money();
        // The wait and refresh let profit build up and show the collect button.
        play("asicnode_user string_value_usd0 10\nasicnode_user invester_value 0\nwait 1\nasicsnode_information update_all_information");
        string output = play("asicnode_user receiver_value 0");
        Assert.Contains("asicnode_button[0]: active False", output);
        // Collecting lifts the balance above the 10.95 left after investing.
        Assert.True(decimal.Parse(shown(output, "usd_wallet"), CultureInfo.InvariantCulture) > 10.95m);

        offline();
        output = play("asicnode_user receiver_value 0");
        Assert.Contains("information: active True", output);
        Assert.Equal(connection_error, shown(output, "information_text"));
    }

    [Fact]
    public void deposit_shows_the_conversion_and_the_pix_code()
    {
        string output = create_wallet(password) + play("deposit SetActive True");
        Assert.Equal("R$10.00=>U$D1.90", shown(output, "cash_convert"));
        string pix_code = shown(output, "pixCodeText");
        Assert.Contains(shown(output, "code_wallet"), pix_code);
        Assert.Equal(pix_code, shown(output, "clipboard"));
        Assert.Matches("qrImage: texture image[0-9]+ [1-9][0-9]*x[1-9][0-9]*", output);

        Assert.Equal("R$100.00=>U$D19.05", shown(play("Deposit inpult_cash 100"), "cash_convert"));
        output = play("Deposit inpult_cash 10.5");
        // A decimal amount makes the scene print a FormatException, and no new conversion is
        // shown.
        Assert.Contains("FormatException", output);
        Assert.Null(shown(output, "cash_convert"));

        // Overwritten so that copy_code has to write the Pix code again.
        GUIUtility.systemCopyBuffer = "something else";
        Assert.Equal(pix_code, shown(play("\nDeposit copy_code"), "clipboard"));

        // Opened before the first price reply, with no wallet, then with no server.
        scene = new Scene();
        output = play("deposit SetActive True");
        Assert.DoesNotContain("FormatException", output);
        Assert.Equal("The server did not return a Pix code. Please try again later.", shown(output, "information_text"));
        offline();
        Assert.Equal(connection_error, shown(play("Deposit update_qr_code"), "information_text"));
    }

    [Fact]
    public void withdraw_lists_the_request_and_its_status()
    {
        wallet_with_money();
        // The key abcde produces no withdrawal row.
        string output = play("withdraw SetActive True\ncash_out string_insert_value 2\ncash_out string_key_pix abcde\ncash_out confirm_create_peding");
        Assert.Equal("U$D2=>R$10.50", shown(output, "convert_real_time"));
        Assert.DoesNotContain("peding_pix_table[0]: active True", output);

        output = play("cash_out string_key_pix key-123456\ncash_out confirm_create_peding");
        Assert.Contains("peding_pix_table[0]: active True", output);
        Assert.Equal("R$10.50", shown(output, "peding_pix_rs[0]"));
        Assert.Equal("Pix Key:key-123456", shown(output, "peding_pix_key[0]"));
        Assert.Equal("Saque em andamento.", shown(output, "peding_pix_status[0]"));
        Assert.Contains("button_cancel_peding_píx: active True", output);
        // 20.95 minus the 2 withdrawn.
        Assert.Equal("18.95", shown(output, "usd_wallet"));

        // Two more requests fill rows 1 and 2 for the status codes below.
        play("cash_out confirm_create_peding\ncash_out confirm_create_peding");
        server.set_status(password, 0, 0);
        // Codes 2 and 3 give the failed-key and key-not-found texts; with all three rows set, the
        // cancel button is inactive.
        server.set_status(password, 1, 2);
        server.set_status(password, 2, 3);
        output = play("asicsnode_information update_all_information");
        Assert.Equal("Saque concluído!", shown(output, "peding_pix_status[0]"));
        Assert.Equal("Chave pix com falhas.", shown(output, "peding_pix_status[1]"));
        Assert.Equal("Chave pix não encontrada.", shown(output, "peding_pix_status[2]"));
        Assert.Contains("button_cancel_peding_píx: active False", output);

        offline();
        Assert.Equal(connection_error, shown(play("cash_out confirm_create_peding"), "information_text"));
        scene = new Scene();
        // Opening the withdraw screen itself contacts the server.
        Assert.Equal(connection_error, shown(play("withdraw SetActive True"), "information_text"));
    }

    [Fact]
    public void cancel_gives_the_withdrawal_back()
    {
        wallet_with_money();
        play("withdraw SetActive True\ncash_out string_insert_value 2\ncash_out string_key_pix key-123456\ncash_out confirm_create_peding");
        string output = play("cash_out cancel_cash_out");
        Assert.Contains("peding_pix_table[0]: active False", output);
        Assert.Equal("20.95", shown(output, "usd_wallet"));
    }
}
