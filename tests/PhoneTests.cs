/*
 * xUnit tests for the phone-number entry screen: each test resets the player and prefs, builds the
 * scene, runs one frame and takes the controller from the Canvas object. The shared static state
 * (Player, ObscuredPrefs, Alraren) is why parallel runs are disabled.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using VelmeRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PhoneTests : IDisposable
{
    GetPhoneSceneController controller;

    public PhoneTests()
    {
        Player.Reset();
        ObscuredPrefs.DeleteAll();
        Scene.Build("http://127.0.0.1:1");
        Player.Frame();
        controller = GameObject.Find("Canvas").GetComponent<GetPhoneSceneController>();
    }

    public void Dispose()
    {
        Player.Reset();
    }

    [Fact]
    public void OKChecksTheNumberAndStoresAGoodOne()
    {
        // The good number has 11 characters, so 12 is 1 too long and 9 is 2 too short.
        string[,] cases = {
            { "0912a234567", controller.illegalCharacters },
            { "091212345678", string.Format(controller.tooLong, 1) },
            { "091212345", string.Format(controller.tooShort, 2) },
            { "19121234567", controller.wrongFormat }
        };
        for (int i = 0; i < cases.GetLength(0); i++)
        {
            controller.inputfield.text = cases[i, 0];
            controller.OKButton_Click();
            Assert.True(controller.messageBox.myGameObject.activeSelf);
            Assert.Equal(cases[i, 1], controller.messageBox.messageText.text);
            // Closes the box so the next case starts with it hidden.
            controller.messageBox.OKButton_Click();
        }
        Assert.False(Alraren.HasPhoneNumber);

        int introDone = 0;
        Action onIntroDone = () => introDone++;
        Alraren.OnIntroDone += onIntroDone;
        controller.inputfield.text = "09121234567";
        controller.OKButton_Click();
        // Unsubscribes so the handler doesn't outlive this test on the static event.
        Alraren.OnIntroDone -= onIntroDone;
        Assert.Equal("09121234567", Alraren.PhoneNumber);
        Assert.Equal(1, introDone);
        Assert.False(controller.messageBox.myGameObject.activeSelf);
    }
}
