/*
 * Holds Inspector-assigned textures and layout sizes, with no logic, for drawing a page list
 * window: platform icons, action icons, selection and add-page images, and button overlays.
 */
using UnityEngine;

public class PageWindowAssets : MonoBehaviour {
  public Texture favIcon;
  public Texture favIcon_dark;
  public Texture titleBackground;
  public Texture titleBackgroundWhite;
  public Texture iconPC;
  public Texture iconWeb;
  public Texture iconWebGL;
  public Texture iconAndroid;
  public Texture iconIOS;
  public Texture iconWindowsPhone;
  public Texture iconSave;
  public Texture iconSaveAndPlay;
  public Texture iconEdit;
  public Texture iconSelect;
  public Texture iconBundle;
  public Texture iconPageTag;
  public Texture iconDuplicate;
  /// <summary>
  /// Several action icons come paired with an Alpha-suffixed texture.
  /// </summary>
  public Texture iconDuplicateAlpha;
  public Texture iconDelete;
  public Texture iconDeleteAlpha;
  public Texture iconArrowUp;
  public Texture iconArrowUpAlpha;
  public Texture iconArrowDown;
  public Texture iconArrowDownAlpha;
  public Texture iconSideArrow;
  public Texture vSelection;
  public Texture hSelection;
  public Texture vAddPageIcon;
  public Texture hAddPageIcon;
  public Texture hObjPageIcon;
  public Texture disabledTexturesOverlay;
  public Texture buttonUpOverlay;
  public Texture buttonDownOverlay;
  public Texture blankPage;

  /// <summary>
  /// Sizes are whole numbers, mostly in v- and h-prefixed pairs; values serialized in the scene or
  /// prefab take precedence over these initializers.
  /// </summary>
  public int headerInfoHeight = 42;
  public int headerPlatformIconHeight = 38;
  public int headerLessonIconHeight = 32;
  public int vButtonHeight = 130;
  public int hButtonHeight = 53;
  public int vOptionHeight = 40;
  public int hOptionHeight = 40;
  public int vPageBorder = 3;
  public int hPageBorder = 3;
  public int vSelectionBorder = 6;
  public int hSelectionBorder = 6;
  public int vNumberSpace = 32;
  public int vArowsHeight = 32;
  public int hArrowSize = 32;
  public int hArrowSpace = 37;
  public int vAddPageHeight = 50;
  public int hAddPageHeight = 50;
}
