/*
 * Two serializable settings holders. Snapshot360 keeps a camera field of view, a 3D rotation and
 * two times in seconds. LayerDescription gathers the values for a 2D, video or 3D layer, grouped
 * by layer kind in its own comments.
 */
using System;
using UnityEngine;

[Serializable]
public class Snapshot360
{
    public string id;
    public float cameraFOV;
    public Vector3 camera3DRotation;
    public float KeyTime;
    public float LingerTime;
    public Snapshot360()
    {

    }

    /// <summary>
    /// Each number is formatted with "F0", so a field of view of 59.6 prints as 60 and fractions of
    /// a second are rounded away.
    /// </summary>
    public override string ToString()
    {
        return string.Format("fov: {0}, rot: {1}, key: {2}s, linger: {3}s", cameraFOV.ToString("F0"), camera3DRotation.ToString("F0"), KeyTime.ToString("F0"), LingerTime.ToString("F0"));
    }
}

[Serializable]
public class LayerDescription
{
    // 2D layer settings
    public Texture layerTexture;
    public Vector2 offset;
    public float alphaCutoff = 0.5f;
    // Used for both 2D and 3D layers
    public Vector2 tiling = new Vector2(1.0f, 1.0f);
    public bool customTilingOffset;
    // Video layer settings
    public string videoPath;
    public UIVideoComponent uiVideoComponent;
    // 3D layer settings
    public float Distance;
    public float Elevation;
    public float Height = 1f;

    public bool UsesParallax;
    public Vector2 HeadMoveAmount;

    public Vector2 UVMoveSpeed ;
    public Vector3 AngleMoveSpeed ;

    public bool PingPong;
    public float PingPongTime;

    public ThreeSixtyViewComponent.ImageType LayerType;

    public SpriteAnimationComponent SpriteAnim;

    public ThreeSixtyViewComponent.LayerShader alphaShader;

    /// <summary>
    /// Sets only the texture and placement values; every other field keeps its initializer, such as
    /// alphaCutoff 0.5 and tiling (1, 1).
    /// </summary>
    public LayerDescription(Texture layerTex, float dist, float height, float elev)
    {
        layerTexture = layerTex;
        Distance = dist;
        Height = height;
        Elevation = elev;
    }
}
