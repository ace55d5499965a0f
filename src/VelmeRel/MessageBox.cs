/*
 * Shows one message or yes/no question at a time on top of WindowBase, and queues any request that
 * arrives while the window is open. Show and Ask fill the text, pick messageLayout or
 * questionLayout and store the callbacks. The buttons run a callback and close the window, and
 * Deactivated then displays the oldest queued request, so requests appear in the order they were
 * made.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
namespace VelmeRel
{
    public class MessageBox : WindowBase
    {

        public Text messageText;

        public GameObject questionLayout;
        public GameObject messageLayout;

        Action yesMethod;
        Action noMethod;

        /// <summary>
        /// Holds requests made while the window was active; Deactivated takes them from the front.
        /// </summary>
        List<MessageStruct> queue = new List<MessageStruct>();

        public void Show(string message,Action done =null)
        {
            if (myGameObject.activeSelf)
            {
                MessageStruct newRequest = new MessageStruct();
                newRequest.messageText = message;
                newRequest.yesMethod = done;
                newRequest.type = 2;
                queue.Add(newRequest);
            }
            else
            {
                messageText.text = message;
                // Both callbacks get done, so closing the window runs it just as OK does.
                yesMethod = noMethod = done;
                questionLayout.SetActive(false);
                messageLayout.SetActive(true);
                Activate();
            }
        }
        public void Ask(string message, Action yes = null, Action no = null)
        {
            if (myGameObject.activeSelf)
            {
                MessageStruct newRequest = new MessageStruct();
                newRequest.messageText = message;
                newRequest.yesMethod = yes;
                newRequest.noMethod = no;
                newRequest.type = 1;
                queue.Add(newRequest);
            }
            else
            {
                messageText.text = message;
                yesMethod = yes;
                noMethod = no;
                questionLayout.SetActive(true);
                messageLayout.SetActive(false);
                Activate();
            }
        }

        /// <summary>
        /// The callback runs before Deactivate, while the window is still active. A Show or Ask it
        /// makes is therefore queued and appears after this one closes.
        /// </summary>
        public void YesButton_Click()
        {
            if (yesMethod != null) yesMethod();
            Deactivate();
        }
        public void NoButton_Click()
        {
            if (noMethod != null) noMethod();
            Deactivate();
        }
        public void OKButton_Click()
        {
            if (yesMethod != null) yesMethod();
            Deactivate();
        }
        public override void CloseButton_Click()
        {
            if (noMethod != null) noMethod();
            base.CloseButton_Click();
        }
        protected override void Deactivated()
        {
            base.Deactivated();
            // Runs after the object is inactive, so the Ask or Show below displays directly
            // instead of queueing again. The item is removed only afterwards.
            if (queue.Count > 0)
            {
                string msg  = queue[0].messageText;
                var yes = queue[0].yesMethod;
                var no = queue[0].noMethod;
                var type =    queue[0].type;
                if (type == 1)
                {
                    Ask(msg, yes, no);
                }
                else if (type ==2)
                {
                    Show(msg, yes);
                }
                queue.RemoveAt(0);
            }
        }

    }
    /// <summary>
    /// type 1 is a question from Ask, and type 2 is a plain message from Show.
    /// </summary>
    public class MessageStruct
    {
        public string messageText;
        public int type;
        public Action yesMethod;
        public Action noMethod;
    }
}
