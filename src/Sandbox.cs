using UnityEngine;

namespace Pankapu
{
    public class Sandbox : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

            // F1 opens the dialog with the ID "DIALOG_01", for debugging.
            if (Input.GetKeyDown(KeyCode.F1))
            {
                var action = new DialogOpenAction();
                action.DialogID = "DIALOG_01";
                action.Start();
            }
        }
    }
}
