// The start's Login scene: the objects its scene file held (see Program.cs and README).
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Start
{
    /// <summary>The key panel (LoginController with the objects it reads and the listeners its
    /// buttons and key field call) and the LoginUpdateController that asks the key server named in
    /// Master.xml for the validation files. No key or validation file comes with it.</summary>
    static void BuildLoginScene()
    {
        Console.WriteLine("[Start] scene " + LoginScene + " (additive)");
        Add<LoginUpdateController>(new GameObject("LoginUpdateController"));

        GameObject root = UI("Login", null);
        root.SetActive(false);
        LoginController login = Add<LoginController>(root);
        login.loginCanvasGroup = Add<CanvasGroup>(root);
        login.animationCanvasGroup = Add<CanvasGroup>(UI("Animation", root));
        login.requestKeyText = Label("RequestKey", root);
        login.requestKeyLabelText = Label("RequestKeyLabel", root);
        login.supportLinkText = Label("SupportLink", root);

        login.keyInput = Add<InputField>(UI("KeyInput", UI("KeyPanel", root)));
        login.keyInput.onValueChanged.AddListener(text => login.KeyInputChanged());
        login.onChechStoredKeyText = Label("Authenticating", root);
        Add<Animator>(login.onChechStoredKeyText.gameObject);
        login.onChechStoredKeyText.gameObject.SetActive(false);

        GameObject authenticate = UI("AuthenticateButton", root);
        Add<Image>(authenticate);
        login.authenticateButton = Add<Button>(authenticate);
        login.authenticateButtonAnimator = Add<Animator>(authenticate);
        login.authenticateText = Label("Text", authenticate);
        login.authenticateButton.onClick.AddListener(login.Authenticate);

        GameObject error = UI("ErrorMessage", root);
        login.errorMessageImage = Add<Image>(error);
        login.errorMessageLayoutElement = Add<LayoutElement>(error);
        login.errorMessageText = Label("Text", error);

        login.updateWarningMessageGameObject = UI("UpdateWarning", root);
        login.updateWarningMessage = Label("Message", login.updateWarningMessageGameObject);
        GameObject update = UI("UpdateButton", root);
        Add<Image>(update);
        login.updateButton = Add<Button>(update);
        login.updateButtonAnimator = Add<Animator>(update);
        login.updateText = Label("Text", update);
        login.updateButton.onClick.AddListener(login.CheckValidationUpdate);
        root.SetActive(true);
    }
}
