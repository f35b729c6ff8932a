/*
 * Lets the user request, cancel and list Pix withdrawals through three option calls to one
 * cash-out endpoint. Amount and key arrive from input events into string fields, and
 * confirm_create_peding sends them as option 1 once both pass a length check; option 2 cancels.
 * After either succeeds, at Start, or when asicsnode_information.update_on is raised, option 3
 * reloads up to three pending rows. Creating and cancelling also raise
 * asicsnode_information.att_balance so the balance is asked for again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
public class cash_out : MonoBehaviour
{
    [SerializeField] private Text convert_real_time;
    [SerializeField] GameObject load_raw_image;
    [SerializeField] GameObject sub_load_raw_image;
    [SerializeField] Text text_information;



    /// <summary>
    /// Latest raw input texts, sent to the server exactly as typed.
    /// </summary>
    string string_key_pix_final = "";
    string string_insert_value_final = "";


    [SerializeField] GameObject button_cancel_peding_píx;
    [SerializeField] GameObject[] peding_pix_table;
    [SerializeField] Text[] peding_pix_rs;
    [SerializeField] Text[] peding_pix_key;
    [SerializeField] Text[] peding_pix_data;
    [SerializeField] Text[] peding_pix_status;




    void Start()
    {
        update_information_peding_pix();
    }


    void Update()
    {

        if (asicsnode_information.update_on)
        {
            update_information_peding_pix();
            // Cleared after one reload so each request is served once.
            asicsnode_information.update_on = false;
        }

    }

    public void string_key_pix(string key_pix_string)
    {
        string_key_pix_final = key_pix_string;
    }

    public void string_insert_value(string insert_value_string)
    {

        string_insert_value_final = insert_value_string;

        // Dollars times rate, the inverse of the deposit preview. Example: "2" with real_convert
        // "5.00" gives R$10.00. float.Parse throws on empty or non-numeric text, which leaves the
        // label unchanged while the field already holds the new text.
        float conversion = float.Parse(insert_value_string, CultureInfo.InvariantCulture)* float.Parse(asicnodeoff.real_convert, CultureInfo.InvariantCulture);


        convert_real_time.text = "U$D" + insert_value_string + "=>R$" + conversion.ToString("F2");

    }

    public void confirm_create_peding()
    {
        // The amount needs at least one character and the key at least six.
        if (string_insert_value_final.Length > 0 && string_key_pix_final.Length > 5)
        {
            StartCoroutine(create_cash_out_peding_pix_IEnumerator());
            load_raw_image.active = true;
            sub_load_raw_image.active = false;

            // att_balance is raised at once, before the server answers, so the balance request may
            // run ahead of the withdrawal.
            asicsnode_information.att_balance = true;
        }


    }

    IEnumerator create_cash_out_peding_pix_IEnumerator()
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        // Option 1 creates a withdrawal for the typed key and amount.
        form.AddField("option", 1);
        form.AddField("password_wallet", Session.password_static);
        form.AddField("chave_pix_wallet", string_key_pix_final);
        form.AddField("valor_escolhido", string_insert_value_final);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/cash_out.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                // On success the list reloads, and that reload hides the loader when it answers.
                update_information_peding_pix();
            }
            else
            {
                // The loader shown by confirm_create_peding stays up under the message.
                sub_load_raw_image.active = true;
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
        }
    }

    public void cancel_cash_out()
    {

        StartCoroutine(cancel_cash_out_peding_pix_IEnumerator());
        load_raw_image.active = true;
        sub_load_raw_image.active = false;
        asicsnode_information.att_balance = true;
    }

    IEnumerator cancel_cash_out_peding_pix_IEnumerator()
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        // Option 2 sends no row identifier, only the password.
        form.AddField("option", 2);
        form.AddField("password_wallet", Session.password_static);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/cash_out.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                update_information_peding_pix();
            }
            else
            {
                sub_load_raw_image.active = true;
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
        }
    }
    private void update_information_peding_pix()
    {

        StartCoroutine(information_peding_pix_IEnumerator());
        load_raw_image.active = true;
        sub_load_raw_image.active = false;
    }



    IEnumerator information_peding_pix_IEnumerator()
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        form.AddField("option", 3);
        form.AddField("password_wallet", Session.password_static);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/cash_out.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                string result = www.downloadHandler.text;
                load_raw_image.active = false;

                // All three rows are hidden first, so rows missing from this reply stay hidden.
                for (int i = 0; i < 3; i++)
                {
                    peding_pix_table[i].active = false;
                }

                // A reply of ten characters or fewer counts as no withdrawals; each record below
                // uses the same threshold.
                if (result.Length > 10)
                {
                    string[] r_array_global = result.Split('度');

                    // Up to three records are read, one per row, in order.
                    for (int pix_i = 0; pix_i < 3; pix_i++)
                    {
                        if (r_array_global[pix_i].Length > 10)
                        {
                            peding_pix_table[pix_i].active = true;

                            string[] r_array_local = r_array_global[pix_i].Split('寬');

                            peding_pix_rs[pix_i].text = "R$" + r_array_local[1];
                            peding_pix_key[pix_i].text = "Pix Key:" + r_array_local[2];
                            peding_pix_data[pix_i].text = r_array_local[3];

                            // Field 4 is a status code; 0, 1, 2 and 3 each set their own message,
                            // and any other value leaves the label as it was.
                            if (byte.Parse(r_array_local[4]) == 0)
                            {
                                peding_pix_status[pix_i].text = "Saque concluído!";
                                // Only the first row drives the cancel button: status 0 hides it,
                                // and any status above 0 shows it, including codes with no
                                // message.
                                if (pix_i == 0)
                                {
                                    button_cancel_peding_píx.active = false;
                                }

                            }else if (byte.Parse(r_array_local[4]) > 0)
                            {
                                if (byte.Parse(r_array_local[4]) == 1)
                                {
                                    peding_pix_status[pix_i].text = "Saque em andamento.";
                                }
                                else if (byte.Parse(r_array_local[4]) == 2)
                                {
                                    peding_pix_status[pix_i].text = "Chave pix com falhas.";
                                }
                                else if (byte.Parse(r_array_local[4]) == 3)
                                {
                                    peding_pix_status[pix_i].text = "Chave pix não encontrada.";
                                }

                                if (pix_i == 0)
                                {
                                    button_cancel_peding_píx.active = true;
                                }
                            }


                        }
                    }


                }
            }
            else
            {
                sub_load_raw_image.active = true;
                text_information.text = "An unexpected error occurred when trying to connect to the server. Please try again later.";
            }
        }
    }

}
