/*
 * Shows a modal message with one button per option and reports the chosen option's label to a
 * callback. The static ShowDialog activates the single instance and runs the wait coroutine on the
 * caller. CreateDialog clones a template button for each option, and OnButtonPress records the
 * pressed label. The coroutine then destroys the buttons, deactivates the dialog and invokes the
 * callback.
 */
using System;
using UnityEngine;
using System.Collections;

public class HUDDialog : MonoBehaviour
{
    public delegate void ReturnCallback(string choice);
    public static HUDDialog instance;
    public TextMesh messageMesh;
    public SolnonexButtonBase buttonBase;
    public Transform buttonContainer;
    private string buttonPressed;

    public static void ShowDialog(MonoBehaviour caller, ReturnCallback ReturnCallback, string message, string[] options)
    {
        // Ignored while a dialog is already active or when there are no options; instance is set
        // only in Start.
        if (instance.gameObject.activeSelf || options.Length == 0)
        {
            return;
        }
        instance.gameObject.SetActive(true);
        caller.StartCoroutine(instance.ShowDialog(ReturnCallback, message, options));
    }

    public static void Clear()
    {
        instance.gameObject.SetActive(false);
    }

    void Start()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        gameObject.SetActive(false);
    }

    IEnumerator ShowDialog(ReturnCallback ReturnCallback, string message, string[] options)
    {
        instance.buttonPressed = string.Empty;
        instance.CreateDialog(message, options);
        // Polls once per frame; the wait ends only when a non-empty label is recorded, so an
        // option with empty text cannot end it.
        while (string.IsNullOrEmpty(instance.buttonPressed))
        {
            yield return new WaitForEndOfFrame();
        }
        // Assumes the container holds only the buttons made by CreateDialog, since each child
        // needs an SolnonexButtonBase.
        for (int i = 0; i < instance.buttonContainer.childCount; i++)
        {
            var button = instance.buttonContainer.GetChild(i).GetComponent<SolnonexButtonBase>();
            button.Activate -= OnButtonPress;
            Destroy(button.gameObject);
        }
        Clear();
        yield return null;
        // The callback runs two frames after the dialog is deactivated.
        yield return null;
        ReturnCallback.Invoke(instance.buttonPressed);
    }

    void CreateDialog(string message, string[] options)
    {
        buttonBase.gameObject.SetActive(true);
        messageMesh.text = message;
        var addV = new Vector3(buttonBase.transform.localScale.x + 30f, 0f, 0f);
        // Buttons are spaced by template width plus 30 and centred on the container; a template
        // scale of 100 with three options gives x = -130, 0, 130.
        var startV = new Vector3(-(addV.x * (options.Length - 1)) / 2f, 0f, 0f);
        for (int i = 0; i < options.Length; i++)
        {
            var button = Instantiate(buttonBase) as SolnonexButtonBase;
            button.transform.parent = buttonContainer;
            button.transform.localPosition = startV + (i * addV);
            button.GetComponentInChildren<TextMesh>().text = options[i];
            button.Activate += OnButtonPress;
        }
        buttonBase.gameObject.SetActive(false);
    }

    void OnButtonPress(object sender, EventArgs e)
    {
        buttonPressed = (sender as SolnonexButtonBase).gameObject.GetComponentInChildren<TextMesh>().text;
    }
}
