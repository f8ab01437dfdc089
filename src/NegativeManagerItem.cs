/*
 * Registers with the NegativeManager while enabled, and unregisters on disable if the manager
 * still exists.
 */
using UnityEngine;

namespace Pankapu
{
public class NegativeManagerItem : MonoBehaviour 
{
    private void OnEnable()
    {
        NegativeManager.Singleton.AddItem(this);
    }

    private void OnDisable()
    {
        if (NegativeManager.Singleton)
        {
            NegativeManager.Singleton.RemoveItem(this);
        }
    }
}
}
