/*
 * Decodes a Base64 bill string into UTF-8 text and logs it, then rewrites that text into JSON-like
 * syntax and parses it. The nested purchase-info field is decoded and logged in turn. Awake passes
 * Parse one fixed encoded sample, so the whole path runs as soon as the component loads.
 */
using System;
using UnityEngine;

public class IOSBillParserTest : MonoBehaviour
{
    void Awake()
    {
        // Fixed encoded sample; only Parse, called right here, reads it.
        string paess = "ewoJInNpZ25hdHVyZSIgPSAiQTIxR1hYNzhTTlJQYzEwRWtkeDlsSkJiQXVoSzZXaHFDa282b2xWKzVhdUJyQTh5UWVDOGJCbjJYU0h0dURoYTRHSjdQbEtUajlGaVBlR05kbG1jTGZZZ0UxSE1rZW5NMXpxQU9mSGdqcjgwZlFnSGJ2UGNsaHFFS0ZLYUs4czZQcm50UW5JbGJaTnNTS0ZndVZYS2ZsQk5PNXFHdTJHelVhQ29YVmdzN3JTaUxJSE82YWtTNXlwVFRmVSt1blAxb2NIMDRzRTRPS3VjVWxsVE5SUVRGVFJyNTlwdER5dk1IQVRqU2pwaHNtOEdHWGMzNkcyWWxldlVIVllUelRveDh1YkNGMXZsaUwzemdjeTNadjRtS1NkNzh0bzR2cXZtalgwSEFxQ0c3V09WNnhJOU85ZjVYSjZ5YmNIQ3M5emRNU1QzSDYxSnVkNnNjSVZrbnB2ZDk1NEFBQVdBTUlJRmZEQ0NCR1NnQXdJQkFnSUlEdXRYaCtlZUNZMHdEUVlKS29aSWh2Y05BUUVGQlFBd2daWXhDekFKQmdOVkJBWVRBbFZUTVJNd0VRWURWUVFLREFwQmNIQnNaU0JKYm1NdU1Td3dLZ1lEVlFRTERDTkJjSEJzWlNCWGIzSnNaSGRwWkdVZ1JHVjJaV3h2Y0dWeUlGSmxiR0YwYVc5dWN6RkVNRUlHQTFVRUF3dzdRWEJ3YkdVZ1YyOXliR1IzYVdSbElFUmxkbVZzYjNCbGNpQlNaV3hoZEdsdmJuTWdRMlZ5ZEdsbWFXTmhkR2x2YmlCQmRYUm9iM0pwZEhrd0hoY05NVFV4TVRFek1ESXhOVEE1V2hjTk1qTXdNakEzTWpFME9EUTNXakNCaVRFM01EVUdBMVVFQXd3dVRXRmpJRUZ3Y0NCVGRHOXlaU0JoYm1RZ2FWUjFibVZ6SUZOMGIzSmxJRkpsWTJWcGNIUWdVMmxuYm1sdVp6RXNNQ29HQTFVRUN3d2pRWEJ3YkdVZ1YyOXliR1IzYVdSbElFUmxkbVZzYjNCbGNpQlNaV3hoZEdsdmJuTXhFekFSQmdOVkJBb01Da0Z3Y0d4bElFbHVZeTR4Q3pBSkJnTlZCQVlUQWxWVE1JSUJJakFOQmdrcWhraUc5dzBCQVFFRkFBT0NBUThBTUlJQkNnS0NBUUVBcGMrQi9TV2lnVnZXaCswajJqTWNqdUlqd0tYRUpzczl4cC9zU2cxVmh2K2tBdGVYeWpsVWJYMS9zbFFZbmNRc1VuR09aSHVDem9tNlNkWUk1YlNJY2M4L1cwWXV4c1FkdUFPcFdLSUVQaUY0MWR1MzBJNFNqWU5NV3lwb041UEM4cjBleE5LaERFcFlVcXNTNCszZEg1Z1ZrRFV0d3N3U3lvMUlnZmRZZUZScjZJd3hOaDlLQmd4SFZQTTNrTGl5a29sOVg2U0ZTdUhBbk9DNnBMdUNsMlAwSzVQQi9UNXZ5c0gxUEttUFVockFKUXAyRHQ3K21mNy93bXYxVzE2c2MxRkpDRmFKekVPUXpJNkJBdENnbDdaY3NhRnBhWWVRRUdnbUpqbTRIUkJ6c0FwZHhYUFEzM1k3MkMzWmlCN2o3QWZQNG83UTAvb21WWUh2NGdOSkl3SURBUUFCbzRJQjF6Q0NBZE13UHdZSUt3WUJCUVVIQVFFRU16QXhNQzhHQ0NzR0FRVUZCekFCaGlOb2RIUndPaTh2YjJOemNDNWhjSEJzWlM1amIyMHZiMk56Y0RBekxYZDNaSEl3TkRBZEJnTlZIUTRFRmdRVWthU2MvTVIydDUrZ2l2Uk45WTgyWGUwckJJVXdEQVlEVlIwVEFRSC9CQUl3QURBZkJnTlZIU01FR0RBV2dCU0lKeGNKcWJZWVlJdnM2N3IyUjFuRlVsU2p0ekNDQVI0R0ExVWRJQVNDQVJVd2dnRVJNSUlCRFFZS0tvWklodmRqWkFVR0FUQ0IvakNCd3dZSUt3WUJCUVVIQWdJd2diWU1nYk5TWld4cFlXNWpaU0J2YmlCMGFHbHpJR05sY25ScFptbGpZWFJsSUdKNUlHRnVlU0J3WVhKMGVTQmhjM04xYldWeklHRmpZMlZ3ZEdGdVkyVWdiMllnZEdobElIUm9aVzRnWVhCd2JHbGpZV0pzWlNCemRHRnVaR0Z5WkNCMFpYSnRjeUJoYm1RZ1kyOXVaR2wwYVc5dWN5QnZaaUIxYzJVc0lHTmxjblJwWm1sallYUmxJSEJ2YkdsamVTQmhibVFnWTJWeWRHbG1hV05oZEdsdmJpQndjbUZqZEdsalpTQnpkR0YwWlcxbGJuUnpMakEyQmdnckJnRUZCUWNDQVJZcWFIUjBjRG92TDNkM2R5NWhjSEJzWlM1amIyMHZZMlZ5ZEdsbWFXTmhkR1ZoZFhSb2IzSnBkSGt2TUE0R0ExVWREd0VCL3dRRUF3SUhnREFRQmdvcWhraUc5Mk5rQmdzQkJBSUZBREFOQmdrcWhraUc5dzBCQVFVRkFBT0NBUUVBRGFZYjB5NDk0MXNyQjI1Q2xtelQ2SXhETUlKZjRGelJqYjY5RDcwYS9DV1MyNHlGdzRCWjMrUGkxeTRGRkt3TjI3YTQvdncxTG56THJSZHJqbjhmNUhlNXNXZVZ0Qk5lcGhtR2R2aGFJSlhuWTR3UGMvem83Y1lmcnBuNFpVaGNvT0FvT3NBUU55MjVvQVE1SDNPNXlBWDk4dDUvR2lvcWJpc0IvS0FnWE5ucmZTZW1NL2oxbU9DK1JOdXhUR2Y4YmdwUHllSUdxTktYODZlT2ExR2lXb1IxWmRFV0JHTGp3Vi8xQ0tuUGFObVNBTW5CakxQNGpRQmt1bGhnd0h5dmozWEthYmxiS3RZZGFHNllRdlZNcHpjWm04dzdISG9aUS9PamJiOUlZQVlNTnBJcjdONFl0UkhhTFNQUWp2eWdhWndYRzU2QWV6bEhSVEJoTDhjVHFBPT0iOwoJInB1cmNoYXNlLWluZm8iID0gImV3b0pJbTl5YVdkcGJtRnNMWEIxY21Ob1lYTmxMV1JoZEdVdGNITjBJaUE5SUNJeU1ERTJMVEV4TFRJMUlEQXlPakl3T2pFMElFRnRaWEpwWTJFdlRHOXpYMEZ1WjJWc1pYTWlPd29KSW5WdWFYRjFaUzFwWkdWdWRHbG1hV1Z5SWlBOUlDSmtZbU5tTVRkbU16bGlZVGt3Tnpka05HUmpPVEV3TVdVd1pUY3lZV05rTmpKbE5ETTVNbVpsSWpzS0NTSnZjbWxuYVc1aGJDMTBjbUZ1YzJGamRHbHZiaTFwWkNJZ1BTQWlNVEF3TURBd01ESTFNemM0TXpVNU1pSTdDZ2tpWW5aeWN5SWdQU0FpTVM0eE1DNHhJanNLQ1NKMGNtRnVjMkZqZEdsdmJpMXBaQ0lnUFNBaU1UQXdNREF3TURJMU16YzRNelU1TWlJN0Nna2ljWFZoYm5ScGRIa2lJRDBnSWpFaU93b0pJbTl5YVdkcGJtRnNMWEIxY21Ob1lYTmxMV1JoZEdVdGJYTWlJRDBnSWpFME9EQXdOamt5TVRRM09EUWlPd29KSW5WdWFYRjFaUzEyWlc1a2IzSXRhV1JsYm5ScFptbGxjaUlnUFNBaU56QXlOalJGTWpFdFF6VXdNeTAwUmpOR0xUa3lSRFl0T1RVMU9UUTROell3UmtRNUlqc0tDU0p3Y205a2RXTjBMV2xrSWlBOUlDSmpiMjB1YjNabGNtMXZZbWxzWlM1b1pYSnZaWE11YVhSbGJURnlkU0k3Q2draWFYUmxiUzFwWkNJZ1BTQWlNVEV3TVRBek56WTRNaUk3Q2draVltbGtJaUE5SUNKeWRTNXZkbVZ5Ylc5aWFXeGxMbWhsY205bGN5STdDZ2tpY0hWeVkyaGhjMlV0WkdGMFpTMXRjeUlnUFNBaU1UUTRNREEyT1RJeE5EYzROQ0k3Q2draWNIVnlZMmhoYzJVdFpHRjBaU0lnUFNBaU1qQXhOaTB4TVMweU5TQXhNRG95TURveE5DQkZkR012UjAxVUlqc0tDU0p3ZFhKamFHRnpaUzFrWVhSbExYQnpkQ0lnUFNBaU1qQXhOaTB4TVMweU5TQXdNam95TURveE5DQkJiV1Z5YVdOaEwweHZjMTlCYm1kbGJHVnpJanNLQ1NKdmNtbG5hVzVoYkMxd2RYSmphR0Z6WlMxa1lYUmxJaUE5SUNJeU1ERTJMVEV4TFRJMUlERXdPakl3T2pFMElFVjBZeTlIVFZRaU93cDkiOwoJImVudmlyb25tZW50IiA9ICJTYW5kYm94IjsKCSJwb2QiID0gIjEwMCI7Cgkic2lnbmluZy1zdGF0dXMiID0gIjAiOwp9";
        Parse(paess);
    }

    /// <summary>
    /// Expects bill to be Base64 for UTF-8 text. Convert.FromBase64String throws FormatException on
    /// malformed input and ArgumentNullException on null. Neither is caught here, so the exception
    /// leaves Awake.
    /// </summary>
    public void Parse(string bill)
    {
        string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(bill));

        // The raw decoded text is logged before rewriting, so both forms appear in the log.
        Debug.Log(string.Format("json = {0}", json));

        // The three replacements turn an equals-separated, semicolon-terminated list into
        // JSON-style pairs. For example, {TAB"a" = "b";NEWLINE} becomes {TAB"a" : "b",}. Each
        // replacement acts on every occurrence in the text.
        json = json.Replace(';', ',');
        json = json.Replace("\n", string.Empty);
        json = json.Replace("=", ":");
        
        Debug.LogFormat("json_prepared = {0}", json);

        // When Parse returns null, only "bad" is logged and nothing else is decoded.
        var j_obj = MiniJSON.JSONObject.Parse(json);
        if(j_obj != null)
        {
            // The purchase-info value is treated as Base64 and goes through the same decode as the
            // outer bill, with the same exceptions on bad input. Its decoded text is only logged,
            // not parsed further.
            string purchase_info = j_obj.GetString("purchase-info");
            string purchase_info_parsed = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(purchase_info));
            Debug.LogFormat("purchase_info = {0}", purchase_info_parsed);
        }
        else
        {
            Debug.Log("bad");
        }
    }
}
