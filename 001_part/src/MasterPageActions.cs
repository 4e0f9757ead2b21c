/*
 * A BaseComponent whose overrides do nothing or return empty values: it has no collider, zero
 * size, and no-op reset, revert, cluster and hide hooks. Its action and event dictionaries start
 * empty and are kept once created, so callers can register entries in them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class MasterPageActions : BaseComponent {
    public static readonly string prefix = "[MASTERPAGE] ";

    public override string name {
        get { return "MasterPage Actions"; }
    }
    
    public Texture icon;

    public override void Reset() {
    }

    public override BoxCollider GetMainCollider() {
        return null;
    }
    public override void UpdateCollider() {
    }
    public override Vector2 GetMainSize() {
        return Vector2.zero;
    }
    public override void OnRevert() {
    }
    public override void OnCluster() {
    }
    protected override void HideColliders_Child() {
    }
    protected override void HideMeshes() {
    }

    public override Dictionary<string, Action> actionsList {
        get {
            // Creating the dictionary lazily means every later access returns the same instance,
            // so entries added by callers persist.
            if(_actionsList == null) {
                _actionsList = new Dictionary<string, Action>();
            }
            return _actionsList;
        }
    }
    public override Dictionary<string, EventHandler<EventArgs>> eventsList {
        get {
            if(_eventsList == null) {
                _eventsList = new Dictionary<string, EventHandler<EventArgs>>();
            }
            return _eventsList;
        }
    }
}
