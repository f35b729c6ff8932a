/*
 * Requests a Pix deposit for a whole-real amount, shows the returned QR image and code, and keeps
 * a real-to-dollar preview on screen. Start and update_qr_code show the loader and run one POST
 * carrying real_brl and Session.password_static. The reply fills pixCode, which copy_code can put
 * on the clipboard again later. inpult_cash and FixedUpdate both redraw the preview from real_brl
 * and asicnodeoff.real_convert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections;
using TMPro;
using System.Globalization;
public class Deposit : MonoBehaviour
{
    TextEditor textEditor = new TextEditor();
    [SerializeField] GameObject load_raw_image;
    [SerializeField] GameObject sub_load_raw_image;
    [SerializeField] Text text_information;
    [SerializeField] RawImage qrImage;
    [SerializeField] private TextMeshProUGUI pixCodeText;
    [SerializeField] private Text cash_convert;
    /// <summary>
    /// Amount in whole reais; the first request, made from Start, sends this default of 10.
    /// </summary>
    private int real_brl = 10;
    string pixCode = "#";
    private float dolar_usd;
    void Start()
    {
        update_qr_code();
    }

    public void inpult_cash(string string_cash)
    {
        // int.Parse throws on empty or decimal input, so the method stops there and real_brl and
        // the preview keep their old values.
        real_brl = int.Parse(string_cash);
        // Example: input "10" with real_convert "5.00" gives 2.00 and the text "R$10.00=>U$D2.00".
        dolar_usd = real_brl / float.Parse(asicnodeoff.real_convert, CultureInfo.InvariantCulture);
        cash_convert.text = "R$" + real_brl.ToString("F2") + "=>U$D" + dolar_usd.ToString("F2");
    }

    void FixedUpdate() {
        // Recomputed every physics step, so a later change to real_convert shows without new
        // input.
        dolar_usd = real_brl / float.Parse(asicnodeoff.real_convert, CultureInfo.InvariantCulture);
        cash_convert.text = "R$" + real_brl.ToString("F2") + "=>U$D" + dolar_usd.ToString("F2");
    }

    public void update_qr_code()
    {
        load_raw_image.active = true;
        StartCoroutine(wallet_deposit_IEnumerator());
    }


    IEnumerator wallet_deposit_IEnumerator()
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        form.AddField("deposit_value", real_brl.ToString());
        form.AddField("password_wallet", Session.password_static);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/cash_in.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                string result = www.downloadHandler.text;

                load_raw_image.active = false;
                
                // A good reply has two parts, a Base64 image and then the Pix code; any other part
                // count goes to the else branch.
                string[] result_array = result.Split('寬');


                if (result_array.Length == 2) {



                    string result_qr_code = result_array[0];
                    pixCode = result_array[1];
                    pixCodeText.text = pixCode;

                    // The code goes on the system clipboard as soon as it arrives; copy_code
                    // repeats this on demand.
                    textEditor.text = pixCode;
                    textEditor.SelectAll();
                    textEditor.Copy();


                    byte[] imageData = Convert.FromBase64String(result_qr_code);
                    Texture2D qrTexture = new Texture2D(256, 256);
                    // LoadImage resizes the texture to the decoded image, so 256x256 is only the
                    // starting size.
                    qrTexture.LoadImage(imageData);
                    qrImage.texture = qrTexture;



                }
                else
                {
                    // The loader is shown again and stays up behind the message.
                    load_raw_image.active = true;
                    sub_load_raw_image.active = true;
                    text_information.text = "The server did not return a Pix code. Please try again later.";
                }

            }
            else
            {
                // load_raw_image is not hidden on this path, so the loader stays under the
                // message.
                sub_load_raw_image.active = true;
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
        }
    }

    public void copy_code()
    {
        textEditor.text = pixCode;
        textEditor.SelectAll();
        textEditor.Copy();
    }
    
}
