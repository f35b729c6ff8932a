/*
 * Sends the current user's actions on a chosen ASIC node to a server script and uses a loading
 * panel to show how they turn out. receiver_value posts option 1 for one entry, and invester_value
 * posts option 2 with an amount that one of the ten string_value_usd setters stored earlier. Both
 * methods pick the entry by index in the asicsnode_information arrays and send the part after the
 * first 'x'. On success they raise static flags on asicsnode_information for other code to act on.
 * The setter for an index has to run before invester_value uses that index, otherwise the slot
 * still holds null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class asicnode_user : MonoBehaviour
{
    /// <summary>
    /// One typed amount per entry, indexed like asicsnode_information.code_mining; filled by the
    /// setters and read by invester_value.
    /// </summary>
    private string[] string_invester_usd = new string[10];
    
    [SerializeField]
    private GameObject loadraw;
    [SerializeField]
    private GameObject loadrawinfo;
    [SerializeField]
    private Text loadrawtext;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void receiver_value(int num_array)
    {
        // Takes the text between the first and second 'x', so "abxc12" yields "c12"; a code with
        // no 'x' throws here, before the request starts or the panel appears.
        string[] carteirasplit = asicsnode_information.code_mining[num_array].Split('x');
        // The coroutine runs up to its first yield and then returns, so the panel lines below
        // always run before any reply arrives on a later frame.
        StartCoroutine(receiver_value_IEnumerator(1, carteirasplit[1], Session.password_static));
        // Shows the loading panel with the info box hidden; a successful reply hides it again, a
        // failed one shows the error in the info box.
        loadraw.active = true;
        loadrawinfo.active = false;
        loadrawtext.text = "";
    }
    private IEnumerator receiver_value_IEnumerator(byte opcao, string code_asic, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        form.AddField("code_asicnode", code_asic);
        form.AddField("password_wallet", password);
        using (UnityWebRequest www = UnityWebRequest.Post("https://api.example/CryptoMiningCompaniesPasta/asicnodeuser.php", form))
        {
            yield return www.SendWebRequest();
            // On failure loadraw stays visible and the info box is shown with the message.
            if (www.isNetworkError || www.isHttpError)
            {
                loadrawinfo.active = true;
                loadrawtext.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
            else
            {
                // The reply body is ignored; success only closes the panel and sets both refresh
                // flags.
                loadraw.active = false;
                asicsnode_information.att_all = true;
                asicsnode_information.update_button = true;
            }
        }
    }
    /// <summary>
    /// Each setter writes one fixed slot, 0 to 9, matching the number in its name, so a setter
    /// exists for every index invester_value may read.
    /// </summary>
    public void string_value_usd0(string string_value)
    {
        string_invester_usd[0] = string_value;
    }
    public void string_value_usd1(string string_value)
    {
        string_invester_usd[1] = string_value;
    }
    public void string_value_usd2(string string_value)
    {
        string_invester_usd[2] = string_value;
    }
    public void string_value_usd3(string string_value)
    {
        string_invester_usd[3] = string_value;
    }
    public void string_value_usd4(string string_value)
    {
        string_invester_usd[4] = string_value;
    }
    public void string_value_usd5(string string_value)
    {
        string_invester_usd[5] = string_value;
    }
    public void string_value_usd6(string string_value)
    {
        string_invester_usd[6] = string_value;
    }
    public void string_value_usd7(string string_value)
    {
        string_invester_usd[7] = string_value;
    }
    public void string_value_usd8(string string_value)
    {
        string_invester_usd[8] = string_value;
    }
    public void string_value_usd9(string string_value)
    {
        string_invester_usd[9] = string_value;
    }

    public void invester_value(int num_array)
    {
        loadraw.active = true;
        loadrawinfo.active = true;
        // The message uses the typed text as it stands and appears before the request is sent; the
        // server reply is added below it on success, and an error replaces it on failure.
        loadrawtext.text = "US$"+string_invester_usd[num_array]+" was debited from your wallet.";
        // If either array entry lacks an 'x', this throws after the panel and debit message are
        // already shown, and no request is sent.
        string[] carteirasplit = asicsnode_information.code_mining[num_array].Split('x');
        // The level comes from farolet_lvl at the same index as the code, split the same way.
        string[] loglvlsplit = asicsnode_information.farolet_lvl[num_array].Split('x');
        StartCoroutine(invester_value_IEnumerator(2, carteirasplit[1], Session.password_static, string_invester_usd[num_array], loglvlsplit[1]));
    }
    private IEnumerator invester_value_IEnumerator(byte opcao, string code_asic, string password, string invester_usd, string lvl_miner_asicnode)
    {
        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        form.AddField("code_asicnode", code_asic);
        form.AddField("password_wallet", password);
        form.AddField("invester_usd_asicnode", invester_usd);
        form.AddField("lvl_miner_asicnode", lvl_miner_asicnode);
        using (UnityWebRequest www = UnityWebRequest.Post("https://api.example/CryptoMiningCompaniesPasta/asicnodeuser.php", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                // Replaces the whole debit message, so after a failure only the error shows.
                loadrawtext.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
            else
            {
                string result = www.downloadHandler.text;
                // Only att_all is set here, not update_button as in the receive path.
                asicsnode_information.att_all = true;
                // Appends the server reply on a new line below the debit message, in the panel
                // that is still open.
                loadrawtext.text +="\n"+ result;
            }
        }
    }
}
