/*
 * Abstract dialog API whose platform subclasses show alerts and text prompts and report the
 * outcome through the supplied callback.
 */
using System;

/// <summary>
/// A cross-platform dialog boxes like Android AlertDialogBox and Xcode UIAlertView.
///
/// http://stackoverflow.com/questions/11824932/how-to-change-the-orientation-of-ios-alertview-in-landscape
/// http://www.raywenderlich.com/2035/10-tips-for-customizing-popup-alerts-on-ios
/// http://stackoverflow.com/questions/1265410/setting-visibility-of-uialertview-textfield
/// </summary>
public abstract class PIDialogBox
{
    public abstract void ShowAlertDialogWithSingleButton(string title, string message, string button, Action<string> action);
    /// <summary>
    /// MarkerTool passes Yes and No labels here and compares the string its callback receives with
    /// the Yes label.
    /// </summary>
    public abstract void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, Action<string> action);
    public abstract void ShowPlainTextPromptDialog(string title, string message, string usernamePlaceholder, string[] buttons, Action<string, string> action);
    public abstract void ShowSecuredTextPromptDialog(string title, string message, string passwordPlaceholder, string[] buttons, Action<string, string> action);
    /// <summary>
    /// The callback takes three strings, against two for the single-field prompts.
    /// </summary>
    public abstract void ShowLoginPromptDialog(string title, string message, string usernamePlaceholder, string passwordPlaceholder, string[] buttons, Action<string, string, string> action);
}
