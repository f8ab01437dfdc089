/*
 * When Return is pressed, appends any non-empty input text as one line to emails.txt under the
 * persistent data path, then loads MainScreen; an empty field skips the write.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pankapu
{
    public class EndDemoMenu : MonoBehaviour
    {
        public InputField EmailInput;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                string email = EmailInput.text;
                if (email != string.Empty)
                {
                    File.AppendAllText(Application.persistentDataPath + "/emails.txt", email + "\r\n");
                }

                SceneManager.LoadScene("MainScreen");
            }
        }
    }
}
