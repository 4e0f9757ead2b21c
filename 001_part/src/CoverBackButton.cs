/*
 * Adds a back button to a panel when the configured behaviour allows it, sizes the button to its
 * image and anchors it at one of nine positions. Awake decides whether to show it,
 * DeployBackButton builds and wires it, and AdjustRectPosition sets anchors and offset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CoverBackButton : MonoBehaviour
{
    public enum Behaviour { SHOW, HIDE, IOS_ONLY }
    public Button backButtonPrefab;
    public RectTransform parentPanel;

    /// <summary>
    /// Each value other than CENTER is a multiple of 45 degrees counterclockwise from the right.
    /// CENTER is 8 because 360 degrees would land back on the right.
    /// </summary>
    public enum Position
    {
        TOP_LEFT =      3,
        TOP_CENTER =    2,
        TOP_RIGHT =     1,
        CENTER_LEFT =   4,
        CENTER =        8,
        CENTER_RIGHT =  0,
        BOTTOM_LEFT =   5,
        BOTTOM_CENTER = 6,
        BOTTOM_RIGHT =  7
    }
    
    void Awake()
    {
        // && binds tighter than ||, so SHOW deploys on any platform and IOS_ONLY deploys only on
        // the iPhone player.
        if (MasterData.CoverBackBehaviour == Behaviour.SHOW ||
            MasterData.CoverBackBehaviour == Behaviour.IOS_ONLY && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            DeployBackButton();
        }
    }

    void DeployBackButton()
    {
        Button backButton = GameObject.Instantiate(backButtonPrefab);
        RawImage backButtonImage = backButton.GetComponentInChildren<RawImage>();
        RectTransform rectTransform = backButton.GetComponent<RectTransform>();
        
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, backButtonImage.texture.width);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, backButtonImage.texture.height);

        backButton.transform.SetParent(parentPanel.transform, false);
        AdjustRectPosition(rectTransform, MasterData.CoverBackPosition, MasterData.CoverBackOffset);
        backButton.onClick.AddListener(() => { AppController.instance.GoLocationUp(); });
    }

    public static void AdjustRectPosition(RectTransform targetRectTransform, Position position, Vector2 offset)
    {
        if (position == Position.CENTER)
        {
            targetRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            targetRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            targetRectTransform.anchoredPosition = Vector2.Scale(targetRectTransform.rect.size / 2f, new Vector2(0, 0));
        }
        else
        {
            float angle = (int)position;
            // Example: TOP_LEFT is 3, or 135 degrees, so the rounded cosine and sine give (-1, 1).
            // The anchor becomes (0, 1), and the rect moves half its size right and down into the
            // corner.
            Vector2 rotationVector = new Vector2(Mathf.Round(Mathf.Cos(angle * Mathf.PI / 4f)), Mathf.Round(Mathf.Sin(angle * Mathf.PI / 4f)));
            Vector2 anchorVector = 0.5f * (Vector2.one + rotationVector);
        
            targetRectTransform.anchorMin = anchorVector;
            targetRectTransform.anchorMax = anchorVector;
            targetRectTransform.anchoredPosition = Vector2.Scale(targetRectTransform.rect.size / 2f, -rotationVector);
        }

        targetRectTransform.anchoredPosition += offset;
    }
}
