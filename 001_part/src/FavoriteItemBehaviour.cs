/*
 * Drives one row of the favorites list. Set binds the row to its list owner and its data. An edit
 * press reveals a remove button and a blocker; then either a remove press deletes the favorite
 * through the owner, or a blocker press hides the button again. The background fade marks the row
 * as highlighted.
 */
using UnityEngine;
using System;

public class FavoriteItemBehaviour : MonoBehaviour
{
    public GameObject background;
    public SolnonexButtonBase editButton;
    public SolnonexButtonBase removeButton;
    public SolnonexButtonBase blocker;
    public TextMesh titleMesh, descriptionMesh;
    [HideInInspector]
    public string location;
    /// <summary>
    /// Assigned only in Set, so Set must run before a remove press.
    /// </summary>
    private HUDFavorite favoriteHUD;

    // Use this for initialization
    void Start()
    {
        editButton.Activate += OnEditPress;
        removeButton.Activate += OnRemovePress;
        blocker.Activate += OnBlockerPress;
    }

    void OnDestroy()
    {
        editButton.Activate -= OnEditPress;
        removeButton.Activate -= OnRemovePress;
        blocker.Activate -= OnBlockerPress;
    }

    void OnEditPress(object sender, EventArgs e)
    {
        blocker.GetComponent<Collider>().enabled = true;
        removeButton.GetComponent<Collider>().enabled = true;
        // The remove button turns 90 degrees and fades in over 0.2 s; OnBlockerPress undoes both
        // with -90 degrees and a fade to 0.
        iTween.RotateAdd(removeButton.gameObject, new Vector3(0f, 0f, 90f), 0.2f);
        iTween.FadeTo(removeButton.gameObject, 1f, 0.2f);
        OnClick(true);
    }

    void OnRemovePress(object sender, EventArgs e)
    {
        blocker.GetComponent<Collider>().enabled = false;
        // The owner rewrites the saved list and, while shown, rebuilds every row, destroying this
        // one.
        favoriteHUD.RemoveFromFavorites(location);
        OnClick(false);
    }

    void OnBlockerPress(object sender, EventArgs e)
    {
        blocker.GetComponent<Collider>().enabled = false;
        removeButton.GetComponent<Collider>().enabled = false;
        iTween.RotateAdd(removeButton.gameObject, new Vector3(0f, 0f, -90f), 0.2f);
        iTween.FadeTo(removeButton.gameObject, 0f, 0.2f);
        OnClick(false);
    }

    public void OnClick(bool active)
    {
        iTween.FadeTo(background.gameObject, active ? 1f : 0f, 0.2f);
    }

    public void Set(HUDFavorite master, SingleFavorite singleFavorite)
    {
        favoriteHUD = master;
        location = singleFavorite.location;
        titleMesh.text = singleFavorite.title;
        descriptionMesh.text = singleFavorite.description;
    }
}
