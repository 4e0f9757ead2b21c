/*
 * Value type that carries a transform snapshot (position, rotation, scale) plus texture and
 * material names; Serializer fills it from a GameObject and applies it back to one.
 */
using UnityEngine;

/// <summary>
/// As a struct it is copied on assignment, so changing a copy leaves the original untouched.
/// </summary>
public struct GameObjectParameters {

    private int _id;
    private Vector3 _position;
    private Quaternion _rotation;
    private Vector3 _scale;
    private string _textureName;
    private string _materialName;
    

    public int id {
        get { return _id; }
        set { _id = value; }
    }

    public Vector3 position {
        get { return _position; }
        set { _position = value; }
    }

    public Quaternion rotation {
        get { return _rotation; }
        set { _rotation = value; }
    }

    public Vector3 scale {
        get { return _scale; }
        set { _scale = value; }
    }

    public string textureName {
        get { return _textureName; }
        set { _textureName = value; }
    }

    public string materialName {
        get { return _materialName; }
        set { _materialName = value; }
    }

    /// <summary>
    /// Aliases materialName: reading or writing name uses the same _materialName field, so the two
    /// always hold the same value.
    /// </summary>
    public string name{
        get { return _materialName; }
        set { _materialName = value; }
    }
}
