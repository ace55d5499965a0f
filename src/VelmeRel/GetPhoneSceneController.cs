/*
 * Drives the start scene: it opens the intro window, validates a typed phone number and passes it
 * on, and maps the Escape key to back or quit. Closing the intro hides the whole root and tells
 * Alraren the intro is done; a valid number goes to Alraren.PhoneNumberRegistered.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace VelmeRel {
    public class GetPhoneSceneController : MonoBehaviour {

        public GameObject rootGameObject;
        public GameObject phoneSectionGameObject;
        public IntroWindow introWindow;
        public InputField inputfield;

        public MessageBox messageBox;
        [Multiline]
        public string tooLong;
        [Multiline]
        public string tooShort;
        [Multiline]
        public string wrongFormat;
        [Multiline]
        public string illegalCharacters;
        [Multiline]
        public string exitConfirmText;

        // Use this for initialization
        void Start() {
            introWindow.Activate(IntroDone);
        }


        void IntroReallyDone() {
            rootGameObject.SetActive(false);
            Alraren.IntroDone();
        }

        void IntroDone() {
            introWindow.Deactivate();
            IntroReallyDone();
        }

        public void OKButton_Click() {
            string inputText = inputfield.text;

            bool hasIllegalCharacter = false;
            // Any non-digit marks the input illegal, so spaces or a leading + are rejected before
            // any length check.
            for (int i = 0; i < inputText.Length; i++) {
                if (!char.IsDigit(inputText[i])) {
                    hasIllegalCharacter = true;
                    break;
                }
            }

            string error = string.Empty;

            // Checks run in this order and only the first failure is shown. The length messages
            // are format strings given the distance from 11: 13 digits fill {0} with 2, "0912"
            // fills it with 7, and empty input is too short by 11.
            if (hasIllegalCharacter)
                error = illegalCharacters;
            else if (inputText.Length > 11)
                error = string.Format(tooLong, inputText.Length - 11);
            else if (inputfield.text.Length < 11)
                error = string.Format(tooShort, 11 - inputText.Length);
            else if (!inputfield.text.StartsWith("09"))
                error = wrongFormat;

            // Only an 11-digit number starting with 09 reaches registration.
            if (!string.IsNullOrEmpty(error))
                messageBox.Show(error);
            else
            {
                Debug.Log("done with " + inputText);
                Alraren.PhoneNumberRegistered(inputText);
            }
        }

        // Update is called once per frame
        void Update() {
            // Escape steps back from the phone section to the intro, or asks to quit while the
            // intro is showing; otherwise it does nothing.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (phoneSectionGameObject.activeSelf)
                {
                    Phone_BackButton_Click();
                }
                else if (introWindow.myGameObject.activeSelf) {
                    GetQuitConfirm();
                }
            }
        }


        public void ExitGame_Click() {
            Debug.Log("Quiting the game");
            Application.Quit();
        }

        public void Phone_BackButton_Click() {
            phoneSectionGameObject.SetActive(false);
            introWindow.Activate(IntroDone);
        }


        public void GetQuitConfirm() {
            messageBox.Ask(exitConfirmText, ExitGame_Click);
        }

    }
}
