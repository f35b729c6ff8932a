/*
 * Polls a server script for price data and stores a node list in static fields. Start sends both
 * requests once, and Update requests prices again every 80 seconds of frame time. The price reply
 * is split into segments by one separator. Each of the first four segments holds a number and a
 * display text separated by a second character, and the fifth segment becomes real_convert. Each
 * text turns green if its number rose or held and red if it fell. A failed request changes
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class asicnodeoff : MonoBehaviour
{
    /// <summary>
    /// Keeps this default rate of 0 until the first price reply replaces it.
    /// </summary>
    public static string real_convert = "0.0";
    /// <summary>
    /// Seconds since the last price poll, built up from frame deltas.
    /// </summary>
    private float cronometer;
    [SerializeField]
    private Text[] crypto_text = new Text[4];
    /// <summary>
    /// Numbers from the previous reply; they start at 0, so after the first reply any text with a
    /// non-negative value is green.
    /// </summary>
    private float[] crypto_float = new float[4];
    public static string[] asicnode_array;
    private void Update()
    {
        cronometer += Time.deltaTime;
        if (cronometer >= 80f)
        {
            StartCoroutine(status_crypto_IEnumerator());
            // Resetting to 0 drops any overshoot, so at 60 fps a poll comes about every 4800
            // frames, slightly over 80 seconds.
            cronometer = 0;
        }
    }

    private IEnumerator status_crypto_IEnumerator()
    {
        WWWForm form = new WWWForm();
        form.AddField("option", 1);
        using (UnityWebRequest www = UnityWebRequest.Post("https://api.example/CryptoMiningCompaniesPasta/asicnodefucoff.php", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
            }
            else
            {
                string result = www.downloadHandler.text;
                string[] convert_global = result.Split('度');
                for (int i_convert = 0; i_convert < crypto_float.Length; i_convert++)
                {
                    string[] convert_local = convert_global[i_convert].Split('寬');
                    crypto_text[i_convert].text = convert_local[1];
                    // Invariant culture makes "1.5" parse the same whatever the device locale.
                    if (crypto_float[i_convert] <= float.Parse(convert_local[0], System.Globalization.CultureInfo.InvariantCulture))
                    {
                        crypto_text[i_convert].color = new Color32(150, 250, 130, 255);
                    }
                    else if (crypto_float[i_convert] > float.Parse(convert_local[0], System.Globalization.CultureInfo.InvariantCulture))
                    {
                        crypto_text[i_convert].color = new Color32(250, 150, 130, 255);
                    }
                    // Stored after the comparison so the next reply is compared against this one.
                    crypto_float[i_convert] = float.Parse(convert_local[0], System.Globalization.CultureInfo.InvariantCulture);
                }

                // The reply needs at least five segments; if it has fewer, this throws after the
                // four texts are already updated.
                real_convert = convert_global[4];

            }
        }
    }
    private void Start()
    {
        StartCoroutine(status_crypto_IEnumerator());
        StartCoroutine(asicnode_IEnumerator());
    }
    private IEnumerator asicnode_IEnumerator()
    {
        WWWForm form = new WWWForm();
        form.AddField("option", 2);
        using (UnityWebRequest www = UnityWebRequest.Post("https://api.example/CryptoMiningCompaniesPasta/asicnodefucoff.php", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
            }
            else
            {
                // asicnode_array stays null until the first successful reply.
                asicnode_array = www.downloadHandler.text.Split('寬');
            }
        }
    }

}
