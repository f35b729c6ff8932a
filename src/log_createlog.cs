/*
 * Handles the wallet login and wallet creation screens. UI input fields push text into three
 * password fields through the setter methods. The two confirm methods check those fields, store
 * the password in Session.password_static and start a coroutine that posts it to the server. Each
 * coroutine reads the reply as a byte: 1 swaps the login/create panel for the main mining panel,
 * and 0 shows an error in the information panel. The setters must run before the confirms, since
 * the "#" defaults are one character long and fail the length check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class log_createlog : MonoBehaviour
{
    /// <summary>
    /// The default "#" has length 1, so confirm_enter_log does nothing until write_password stores
    /// at least two characters.
    /// </summary>
    string password_wallet = "#";
    string password_wallet_original = "#";
    string password_wallet_paralel = "#";

    [SerializeField]
    GameObject table_load;
    [SerializeField]
    GameObject table_information;
    [SerializeField]
    Text text_information;
    [SerializeField]
    GameObject table_log_logcreate; //desativa a tela de criação de password
    [SerializeField]
    GameObject table_crypto_mining; //ativa a tela principal

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Called with the current text of the login field; it only stores the value and checks
    /// nothing.
    /// </summary>
    public void write_password(string string_password)
    {
        password_wallet = string_password;
    }

    public void confirm_enter_log()
    {
        // The length must be strictly more than one: "ab" passes, while "a" or an unset field does
        // not, and no message is shown in that case.
        if (password_wallet.Length > 1)
        {
            // The coroutine runs on later frames, so the panel toggles and Session.password_static
            // below are set before any server reply, whatever that reply turns out to be.
            StartCoroutine(log_IEnumerator(1, password_wallet));
            table_load.SetActive(true);
            table_information.SetActive(false);
            Session.password_static = password_wallet;
        }
    }

    private IEnumerator log_IEnumerator(byte opcao, string password_coroutine)
    {
        WWWForm form = new WWWForm();
        // Option 1 marks this post to the shared endpoint as a login; wallet creation sends option
        // 2 and names its password field differently.
        form.AddField("option", opcao);
        form.AddField("password", password_coroutine);

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.crypto-server.example/CryptoMiningCompaniesPasta/log_createlog.php", form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                table_load.SetActive(true);
                table_information.SetActive(true);
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
            else
            {
                string resultado_string = www.downloadHandler.text;

                // A reply other than 0 or 1 matches neither branch and leaves the panels as they
                // are.
                if (byte.Parse(resultado_string) == 0)
                {
                    table_load.SetActive(true);
                    table_information.SetActive(true);
                    text_information.text = "This password does not represent any registered wallet. Try another password or register a wallet.";
                }
                else if(byte.Parse(resultado_string) == 1)
                {
                    table_log_logcreate.SetActive(false);
                    table_crypto_mining.SetActive(true);
                    table_load.SetActive(true);
                }
            }
        }
    }

    public void void_password_wallet_original(string string_password)
    {
        password_wallet_original = string_password;
    }

    public void void_password_wallet_paralel(string string_password)
    {
        password_wallet_paralel = string_password;
    }

    /// <summary>
    /// Both fields must be equal and longer than one character: "abc" and "abc" passes, while "abc"
    /// and "abd" goes to the error message.
    /// </summary>
    public void confirm_enter_create_log()
    {
        if (password_wallet_original == password_wallet_paralel && password_wallet_original.Length > 1)
        {
            StartCoroutine(create_log_IEnumerator(2, password_wallet_original));
            table_load.SetActive(true);
            table_information.SetActive(false);
            Session.password_static = password_wallet_original;
        }
        else
        {
            table_load.SetActive(true);
            table_information.SetActive(true);
            text_information.text = "This password has some kind of error. The password must have 10 digits and be the same before confirming the creation of the wallet.";
        }
    }

    private IEnumerator create_log_IEnumerator(byte opcao, string password_coroutine)
    {
        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        // The field is named wallet_password here, not password as in the login form.
        form.AddField("wallet_password", password_coroutine);

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.crypto-server.example/CryptoMiningCompaniesPasta/log_createlog.php", form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                table_load.SetActive(true);
                table_information.SetActive(true);
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
            else
            {
                string resultado_string = www.downloadHandler.text;

                if (byte.Parse(resultado_string) == 0)
                {
                    table_load.SetActive(true);
                    table_information.SetActive(true);
                    text_information.text = "This password has some kind of error. The password must have 10 digits and be the same before confirming the creation of the wallet.";
                }
                else if (byte.Parse(resultado_string) == 1)
                {
                    // Success is handled the same way as in login: the login/create panel is
                    // hidden and the mining panel is shown.
                    table_log_logcreate.SetActive(false);
                    table_crypto_mining.SetActive(true);
                    table_load.SetActive(true);
                }
            }
        }
    }
}
