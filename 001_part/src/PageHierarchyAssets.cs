/*
 * Holds textures, row heights and an optional font as Inspector-assigned fields, with no logic of
 * its own, for drawing a page hierarchy view.
 */
using UnityEngine;

public class PageHierarchyAssets : MonoBehaviour {
  /// <summary>
  /// Icons come in pairs, the second carrying a _dark suffix.
  /// </summary>
  public Texture favIcon;
  public Texture favIcon_dark;
  public Texture iconToolbarRefresh;
  public Texture iconToolbarRefresh_dark;
  public Texture iconToolbarSort;
  public Texture iconToolbarSort_dark;
  public Texture iconToolbarSettings;
  public Texture iconToolbarSettings_dark;
  public Texture titleBackground;
  public Texture titleBackgroundWhite;
  public Texture topicBackground;
  public Texture selectionBlue;
  public Texture selectionWarning;
  public Texture selectionError;
  public Texture itemBackground;
  public Texture itemBackgroundBorder;
  /// <summary>
  /// Border textures for the blue, warning and error states each have an Expanded variant.
  /// </summary>
  public Texture itemBackgroundBorderBlue;
  public Texture itemBackgroundBorderBlueExpanded;
  public Texture itemBackgroundBorderWarning;
  public Texture itemBackgroundBorderWarningExpanded;
  public Texture itemBackgroundBorderError;
  public Texture itemBackgroundBorderErrorExpanded;
  public Texture selectionBorder;
  public Texture selectionBorderBlue;
  public Texture selectionBorderBlueExpanded;
  public Texture selectionBorderWarning;
  public Texture selectionBorderWarningExpanded;
  public Texture selectionBorderError;
  public Texture selectionBorderErrorExpanded;

  public Texture foldTrue;
  public Texture foldTrue_dark;
  public Texture foldFalse;
  public Texture foldFalse_dark;


  /// <summary>
  /// Heights are whole-number defaults; values serialized in the scene or prefab take precedence
  /// over these initializers.
  /// </summary>
  public int headerTitleHeight = 40;
  public int contentTopicHeight = 36;
  public int contentItemHeight = 24;

  public Font optionalFont;
  /// <summary>
  /// With no initializer, fontSize defaults to 0.
  /// </summary>
  public int fontSize;
}
