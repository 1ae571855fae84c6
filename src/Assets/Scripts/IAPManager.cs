/*
 * Purchase only logs the request and records a metrics event formatted as IAP:id:amount.
 */
using UnityEngine;

internal class IAPManager
{
    public static GameObject ManagerObject;

    public static void Init()
    {
        if (ManagerObject == null)
        {}
    }

    public static void Purchase(string ID, int Amount)
    {
        Debug.Log("Purchase issued " + ID + " #" + Amount);
        MetricsManager.LogEvent("IAP:"+ID+":"+Amount);
    }
}

public class IAPManagerComponent : MonoBehaviour
{
}
