// Stand-in for the AppsFlyer analytics SDK's AppsFlyer class (not shipped with the project). Nothing is
// sent anywhere: it keeps the customer user id and logs the receipts it is asked to validate.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    static string customerUserId;

    public static void setCustomerUserID(string id)
    {
        customerUserId = id;
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> additionalParameters)
    {
        Debug.Log("AppsFlyer: receipt of " + customerUserId + " for " + price + " " + currency + " not sent (no AppsFlyer here)");
    }
}
