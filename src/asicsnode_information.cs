/*
 * Fills a panel of up to ten mining slots from three option requests to one endpoint, then
 * animates them. Start asks option 1 for the wallet code and balance and option 2 for the slot
 * list. Option 2's reply writes code_mining and farolet_lvl as "slot x value" strings and then
 * starts option 3, whose profits are matched to slots through code_mining. Update polls static
 * flags that other scripts set, and every 0.1 s it pulses each filled slot's glow, flickers its
 * five lamps and shows a random status line.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Networking;
using System;
using System.Collections;

public class asicsnode_information : MonoBehaviour
{
    [SerializeField] GameObject load_raw_image;

    /// <summary>
    /// Set by update_all_information; cash_out's Update reads it to reload its pending list and
    /// then clears it.
    /// </summary>
    public static bool update_on;
    private string[] farolet_lvl_user;
    /// <summary>
    /// Per slot "index x step x 0", written by option 2; Update reads the index and step from it.
    /// </summary>
    public static string[] farolet_lvl = new string[10];
    /// <summary>
    /// Current glow alpha per slot, kept between 0 and 255.
    /// </summary>
    private byte[] intensit_farolet = new byte[10];
    /// <summary>
    /// One direction flag covers every slot: true raises alpha, false lowers it.
    /// </summary>
    private bool intensit_farolet_bool = true;
    [SerializeField] private RawImage[] farolet_blue;
    [SerializeField] private Text[] status_asicnode;
    [SerializeField] private RawImage[] asicnode_flag1_raw;
    [SerializeField] private RawImage[] asicnode_flag2_raw;
    [SerializeField] private RawImage[] asicnode_flag3_raw;
    [SerializeField] private RawImage[] asicnode_flag4_raw;
    [SerializeField] private RawImage[] asicnode_flag5_raw;
    [SerializeField] private RawImage[] asicnode_flag6_raw;
    [SerializeField] private RawImage[] asicnode_flag7_raw;
    [SerializeField] private RawImage[] asicnode_flag8_raw;
    [SerializeField] private RawImage[] asicnode_flag9_raw;
    [SerializeField] private RawImage[] asicnode_flag10_raw;

    /// <summary>
    /// Seconds since the last animation tick; it is reset to zero rather than reduced, so time past
    /// 0.1 s is dropped.
    /// </summary>
    private float tempoAcumulado = 0f;
    /// <summary>
    /// Static flags another script sets to ask for a refresh on this object's next Update; each is
    /// cleared after use.
    /// </summary>
    public static bool att_all;
    public static bool att_balance;

    void Update()
    {
        

        // att_balance refreshes only the option 1 balance, not the slot list.
        if (att_balance)
        {
            StartCoroutine(wallet_information_IEnumerator(1, Session.password_static));
            att_balance = false;
        }
            
        
        if (att_all)
        {
            // att_all reruns Start, which asks for balance and slot list; option 3 then follows
            // from option 2.
            Start();
            att_all = false;
        }
        
        tempoAcumulado += Time.deltaTime;

        if (tempoAcumulado >= 0.1f)
        {
            // Only slots with a code_mining entry animate, so empty slots keep their last colors.
            for (int i_m = 0; i_m < farolet_lvl.Length;  i_m++) 
            {
                if (code_mining[i_m] != null)
                {
                    // For "2x15x0" this gives slot index 2 and step 15.
                    farolet_lvl_user = farolet_lvl[i_m].Split('x');

                    if (intensit_farolet_bool)
                    {
                        // Worked example, step 30 from 0: 30, 60 ... 240, then 270 is held to 255
                        // by Math.Min before the byte cast; 255 is at least 250, so the flag flips
                        // and alpha then falls by 30 per tick.
                        intensit_farolet[i_m] = (byte)Math.Min(intensit_farolet[i_m] + byte.Parse(farolet_lvl_user[1]), 255);
                    }
                    else if (intensit_farolet_bool == false)
                    {
                        // Math.Max holds the result at 0 before the byte cast, so 10 - 30 gives 0,
                        // which flips the flag back to rising.
                        intensit_farolet[i_m] = (byte)Math.Max(intensit_farolet[i_m] - byte.Parse(farolet_lvl_user[1]), 0);
                    }
                        

                    // The glow is chosen by the index stored in the string, not by i_m, though
                    // option 2 writes the two equal.
                    farolet_blue[byte.Parse(farolet_lvl_user[0])].color = new Color32(40, 255, 255, intensit_farolet[i_m]);

                    // Because the flag is shared, one slot reaching a bound changes the direction
                    // for every slot from then on.
                    if (intensit_farolet[i_m] >= 250)
                    {
                        intensit_farolet_bool = false;
                    }
                    else if (intensit_farolet[i_m] <= 0)
                    {
                        intensit_farolet_bool = true;
                    }





                    // The int overload of Random.Range excludes its upper bound, so this is 0 to
                    // 40.
                    int id_code = UnityEngine.Random.Range(0, 41);


                    // Each slot has five lamps, and every lamp is repainted on each tick.
                    for (byte k = 0; k < 5; k++)
                    {
                       // Values run 0 to 34 and only 1 picks the light color, so about one lamp in
                       // 35 lights up per tick.
                       int flag_random_blink = UnityEngine.Random.Range(0, 35);

                       // Slot index 0 to 9 picks which of the ten lamp arrays to paint; the blocks
                       // below differ only in the array used.
                       if (byte.Parse(farolet_lvl_user[0]) == 0)
                       {
                          if (flag_random_blink == 1)
                          {
                              asicnode_flag1_raw[k].color = new Color32(255, 255, 200, 255);

                          }
                          else
                          {
                              asicnode_flag1_raw[k].color = new Color32(255, 200, 200, 255);
                          }
                       }

                       if (byte.Parse(farolet_lvl_user[0]) == 1)
                       {
                           if (flag_random_blink == 1)
                           {
                               asicnode_flag2_raw[k].color = new Color32(255, 255, 200, 255);

                          }
                           else
                           {
                               asicnode_flag2_raw[k].color = new Color32(255, 200, 200, 255);
                           }
                       }

                        if (byte.Parse(farolet_lvl_user[0]) == 2)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag3_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag3_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 3)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag4_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag4_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 4)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag5_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag5_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 5)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag6_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag6_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 6)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag7_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag7_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 7)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag8_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag8_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 8)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag9_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag9_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }

                        if (byte.Parse(farolet_lvl_user[0]) == 9)
                        {
                            if (flag_random_blink == 1)
                            {
                                asicnode_flag10_raw[k].color = new Color32(255, 255, 200, 255);

                            }
                            else
                            {
                                asicnode_flag10_raw[k].color = new Color32(255, 200, 200, 255);
                            }
                        }


                    }


                    // Any exception here, such as id_code past the end of
                    // asicnodeoff.asicnode_array, is swallowed and the status text keeps its old
                    // value.
                    try
                    {
                        status_asicnode[byte.Parse(farolet_lvl_user[0])].text = asicnodeoff.asicnode_array[id_code];
                    }
                    catch { }
                }
            }

            tempoAcumulado = 0f;
        }



    }

    /// <summary>
    /// Options 1, 2 and 3 ask the same endpoint for balance, machine list and profits. Option 3
    /// matches against code_mining, which option 2 fills, so it is asked once option 2 has answered.
    /// </summary>
    void Start()
    {
        
        // Both requests start in the same frame and run side by side.
        StartCoroutine(wallet_information_IEnumerator(1, Session.password_static));
        StartCoroutine(asicnode_list_IEnumerator(2, Session.password_static));

    }



    /// <summary>
    /// True while a refresh waits; the next option 3 reply, good or failed, hides the loader and
    /// clears it. It starts true, so the first reply after launch does this too.
    /// </summary>
    public static bool update_button = true;

    public void update_all_information()
    {
        // Starts options 1 and 2, then raises update_button and update_on so the loader hides on
        // the option 3 reply and cash_out reloads its pending list.
        Start();
        load_raw_image.active = true;
        update_button = true;
        update_on = true;
    }
    private string[] code_usd_array;
    [SerializeField] private Text code_wallet;
    [SerializeField] private Text usd_wallet;

    IEnumerator wallet_information_IEnumerator(byte opcao, string password_coroutine)
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        form.AddField("wallet_password", password_coroutine);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/adicnodestatus.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                string result = www.downloadHandler.text;

                // A reply of zero or one character leaves both labels as they were; field 0 of the
                // split is not read.
                if (result.Length > 1)
                {
                    code_usd_array = result.Split('寬');

                    code_wallet.text = code_usd_array[1];
                    usd_wallet.text = code_usd_array[2];
                }
            }
        }
    }
    private string[] array_asicnode_information_global;
    private string[] array_asicnode_information;
    [SerializeField] private Text[] usd_mining;
    [SerializeField] private Text[] name_mining;
    [SerializeField] private Texture2D[] texture_2d_flag;
    [SerializeField] private RawImage[] rawimage_flag;

    IEnumerator asicnode_list_IEnumerator(byte opcao, string password_coroutine)
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        form.AddField("wallet_password", password_coroutine);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/adicnodestatus.php", form))
        {
            yield return www.SendWebRequest();
            // Option 3's reply is read in a later frame, after this one has filled code_mining.
            StartCoroutine(asicnode_lucro_IEnumerator(3, password_coroutine));

            // Option 3 has already been started above, whether or not this request failed.
            if (!www.isNetworkError && !www.isHttpError)
            {
                string result = www.downloadHandler.text;
                // Slots missing from this reply are emptied.
                Array.Clear(code_mining, 0, code_mining.Length);
                // Records map to slots by position: record n fills slot n, and a record of one
                // character or fewer leaves its slot empty.
                array_asicnode_information_global = result.Split('度');


                for (int asic_n = 0; asic_n < array_asicnode_information_global.Length; asic_n++)
                {

                    if (array_asicnode_information_global[asic_n].Length > 1)
                    {
                        array_asicnode_information = array_asicnode_information_global[asic_n].Split('寬');
                        // Example: record 2 with field 1 "57" and field 2 "15" gives
                        // code_mining[2] = "2x57" and farolet_lvl[2] = "2x15x0"; the trailing 0 is
                        // not read anywhere in this class.
                        code_mining[asic_n] = asic_n + "x" + array_asicnode_information[1];
                        farolet_lvl[asic_n] = asic_n + "x" + array_asicnode_information[2] +"x"+"0";
                        usd_mining[asic_n].text = "ASIC&Node: US$" + array_asicnode_information[3];
                        name_mining[asic_n].text = array_asicnode_information[4];
                        // Field 5 indexes texture_2d_flag; byte.Parse throws on non-numeric text
                        // or values above 255.
                        rawimage_flag[asic_n].texture = texture_2d_flag[byte.Parse(array_asicnode_information[5])];
                    }
                }
            }
        }
    }

    private string[] array_asicnode_lucro_global;
    private string[] array_asicnode_lucro;
    private string[] code_mining_user;

    IEnumerator asicnode_lucro_IEnumerator(byte opcao, string password_coroutine)
    {
        // Código relacionado à criação do WWWForm e do UnityWebRequest.

        WWWForm form = new WWWForm();
        form.AddField("option", opcao);
        form.AddField("wallet_password", password_coroutine);

        using (UnityWebRequest www = UnityWebRequest.Post("https://wallet-api.example/api/adicnodestatus.php", form))
        {
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                
                string result = www.downloadHandler.text;

                // Hides the loader on the first reply after a refresh request.
                if (update_button) 
                {
                    load_raw_image.active = false;
                    update_button = false;
                }
                
                array_asicnode_lucro_global = result.Split('度');

                // Every slot's profit label is cleared and its button hidden first, so only
                // matches from this reply show.
                for (int l_US = 0; l_US < code_mining.Length; l_US++)
                {
                    asicnode_lucro[l_US].text = "";
                    asicnode_button[l_US].active = false;
                }

                // Each record is compared, by field 1, against the code part of every code_mining
                // entry.
                for (int asic_n = 0; asic_n < array_asicnode_lucro_global.Length; asic_n++)
                {
                    if (array_asicnode_lucro_global[asic_n].Length > 1)
                    {
                        
                            array_asicnode_lucro = array_asicnode_lucro_global[asic_n].Split('寬');

                            for (int code_m = 0; code_m < code_mining.Length; code_m++)
                            {
                                
                                if (code_mining[code_m] != null)
                                {
                                    code_mining_user = code_mining[code_m].Split('x');


                                    // Example: field 1 "57" and code_mining[2] = "2x57" match, so
                                    // slot 2 is filled; both sides are parsed as integers, so
                                    // "057" matches too.
                                    if (int.Parse(array_asicnode_lucro[1]) == int.Parse(code_mining_user[1]))
                                    {
                                        // A profit reading exactly "0.00" as text leaves the slot
                                        // blank and its button hidden; "0" would still show.
                                        if (array_asicnode_lucro[2] != "0.00")
                                        {
                                            asicnode_lucro[byte.Parse(code_mining_user[0])].text = "+US$" + array_asicnode_lucro[2];
                                            asicnode_button[byte.Parse(code_mining_user[0])].active = true;
                                        }


                                    }


                                }
                            }


                    }


                }
            }
            else if (update_button)
            {
                // A failed reply also ends the waiting state, leaving the profit labels as they
                // were.
                load_raw_image.active = false;
                update_button = false;
            }
        }
    }
    [SerializeField] private Text[] asicnode_lucro;


    /// <summary>
    /// Per-slot "index x code" strings, null for empty slots; option 2 writes them, and option 3
    /// and Update read them.
    /// </summary>
    public static string[] code_mining = new string[10];
    [SerializeField] private GameObject[] asicnode_button;
}
