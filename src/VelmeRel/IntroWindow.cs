/*
 * Pages through the intro texts held by Alraren.Instance and reports when the player closes the
 * window. Activate stores the completion callback and resets to page 0, and each change of
 * PageIndex redraws the text, switches between the last-page and other-page layouts and plays the
 * flip animation. Instance is set by Activate and cleared in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace VelmeRel {
    public class IntroWindow : MonoBehaviour {
        public Text text;
        public Text inviteButtonText;
        public GameObject myGameObject;
        public GameObject lastPageLayout, otherPagesLayout;
        public GameObject normalVersionButton, limitedTimeVersionButton;
        public Animator windowAnimator;
        public GetPhoneSceneController controller;


        private static IntroWindow _instance;
        public static IntroWindow Instance { get { return IntroWindow._instance; } }
        void OnDestroy() {
            IntroWindow._instance = null;
        }
        int pageIndex;

        System.Action OnDone;

        public int PageIndex {
            get {
                return pageIndex;
            }
            // The setter does no bounds check: stepping past the last text makes the array lookup
            // in ActuallyChangeThePage throw.
            private set {
                pageIndex = value;

                ActuallyChangeThePage();

                windowAnimator.SetTrigger("flip");
            }
        }

        void ActuallyChangeThePage() {
            text.text = Alraren.Instance.introText[pageIndex];

            // With three texts, only index 2 shows the last-page layout.
            bool lastPage = pageIndex == Alraren.Instance.introText.Length - 1;
            lastPageLayout.SetActive(lastPage);
            otherPagesLayout.SetActive(!lastPage);
        }

        // Use this for initialization
        void Start() {
            // Shows the first text without the flip that the PageIndex setter would trigger.
            text.text = Alraren.Instance.introText[0];
        }

        public void Activate(System.Action OnDone) {
            this.OnDone = OnDone;
            PageIndex = 0;
            normalVersionButton.SetActive(true);
            inviteButtonText.text = Alraren.Instance.inviteText;

            IntroWindow._instance = this;
            myGameObject.SetActive(true);
        }
        public void NextPage_Click() {
            PageIndex++;
        }

        public void CloseButton_Click() {
            // During the free period, closing asks to quit instead of finishing the intro.
            if (Alraren.Instance.IsFreeFor48Hours) controller.GetQuitConfirm();
            else {
                myGameObject.SetActive(false);
                if (OnDone != null) OnDone();
            }
        }

        public void Register_Click() {
            Alraren.IntroDone();
        }

        public void UserRegistered() {

              if (OnDone != null) OnDone();
        }


        /// <summary>
        /// Records the store token, shows the congratulation and grants the reward only on success;
        /// a failure does nothing.
        /// </summary>
        void _Subscribed(int index, bool successful, string token) {
            if (successful) {
                Alraren.RegisteredViaStore(token, string.Empty);

                Alraren.Instance.ShowMessage(Messages.CongratsOnSubscribe);
                Alraren.GiveReward();
            }
        }

        public void Deactivate() {
            myGameObject.SetActive(false);
        }
    }
}
