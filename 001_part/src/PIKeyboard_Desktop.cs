/*
 * Stands in for an on-screen keyboard by adding the characters typed since the last frame to a
 * buffer each time GetText runs while active. Opening and closing set and clear
 * AppController.lockLocationUp.
 */
using System;
using UnityEngine;

public class PIKeyboard_Desktop : PIKeyboard
{
	private bool multiline = false;
	private bool active = false;
	private string inputText;

	public override void OpenKeyboard(string initialText)
	{
		active = true;
		multiline = false;
		inputText = initialText;
		AppController.lockLocationUp = true;
	}

	public override void OpenKeyboard(string initialText, bool hideInput, KeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
	{
		// The short overload resets multiline, so the caller's flag must be applied after it; the
		// other options are ignored.
		OpenKeyboard(initialText);
		this.multiline = multiline;
	}

	public override void CloseKeyboard()
	{
		active = false;
		AppController.lockLocationUp = false;
	}

	public override void ClearText()
	{
		inputText = string.Empty;
	}

	public override string GetText()
	{
		if (active)
		{
			char c;
			string inputString = Input.inputString;
			for (int i = 0; i < inputString.Length; i++)
			{
				c = inputString[i];
				// Code 8 deletes the last buffered character, if there is one.
				if (c == 8)
				{
					if (inputText.Length > 0)
						inputText = inputText.Substring(0, inputText.Length - 1);
				}
				else if (c == '\n' || c == '\r') // New line or carriage return
				{
					if (multiline) inputText += System.Environment.NewLine;
					else CloseKeyboard();
				}
				else
				{
					inputText += c;
				}
			}
		}

		if (Input.GetKey(KeyCode.Escape))
		{
			CloseKeyboard();
		}

		return inputText;
	}

	public override bool isActive
	{
		get
		{
			return active;
		}
	}
}
