/*
 * Once Start has subscribed it, the object's SolnonexButtonBase Activate event loads the "Loader"
 * scene.
 */
using UnityEngine;
using System;

public class DRM : MonoBehaviour 
{
    void Start()
    {
        SolnonexButtonBase button = GetComponent<SolnonexButtonBase>();
        if (button != null)
        {
            // Does nothing if the object has no SolnonexButtonBase.
            button.Activate += (object sender, EventArgs e) =>
            {
                GotoLoader();
            };
        }
    }

    private void GotoLoader()
    {
        Application.LoadLevel("Loader");
    }
}
