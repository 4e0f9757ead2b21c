// The start's Login scene: the objects its scene file held (see Program.cs and README).
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Start
{
    static void BuildLoginScene()
    {
        Console.WriteLine("[Start] scene " + LoginScene + " (additive)");
        GameObject root = UI("Login", null);
        root.SetActive(false);
        LoginController login = Add<LoginController>(root);
        login.loginCanvasGroup = Add<CanvasGroup>(root);
        login.requestKeyText = Label("RequestKey", root);
        login.updateText = Label("Update", root);
        login.requestKeyLabelText = Label("RequestKeyLabel", root);
        login.supportLinkText = Label("SupportLink", root);
        login.authenticateText = Label("Authenticate", root);
        login.onChechStoredKeyText = Label("Authenticating", root);
        login.updateWarningMessage = Label("Message", UI("UpdateWarning", root));
        login.errorMessageImage = Add<Image>(UI("ErrorMessage", root));
        login.updateButton = Add<Button>(UI("UpdateButton", root));
        root.SetActive(true);
    }
}
