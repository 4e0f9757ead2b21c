// Stand-in for the iTween tweening library (small working replacement; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens that run over frames. Every call adds an iTween component to the target GameObject; its
/// Update waits "delay" seconds, then moves the value from where it is to where it should be over
/// "time" seconds (Time.deltaTime) along the "easetype" curve, and calls the "onstart", "onupdate"
/// and "oncomplete" methods by name (GameObject.SendMessage on the "...target" object, the tweened
/// one by default, with "...params"; ValueTo's onupdate gets the current value). Defaults: time 1 s,
/// delay 0, easeOutExpo, no loop, world space. A move, scale, rotate or fade tween that starts
/// while another one of the same kind runs on the object replaces it (or gives way when both have
/// the same arguments); value tweens never conflict. The ...Update methods take one damped step
/// towards the target (straight to it with time 0) and are meant to be called every frame.
/// </summary>
public class iTween : MonoBehaviour
{
    // All easing curves, in iTween's order: data and callers refer to them by name or by number
    // (ThreeSixtyViewComponent.MyEaseTypes casts 2, 14, 20 to easeInOutQuad, easeInOutSine, easeInOutCirc).
    public enum EaseType
    {
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInOutCubic,
        easeInQuart,
        easeOutQuart,
        easeInOutQuart,
        easeInQuint,
        easeOutQuint,
        easeInOutQuint,
        easeInSine,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInOutExpo,
        easeInCirc,
        easeOutCirc,
        easeInOutCirc,
        linear,
        spring,
        easeInBounce,
        easeOutBounce,
        easeInOutBounce,
        easeInBack,
        easeOutBack,
        easeInOutBack,
        easeInElastic,
        easeOutElastic,
        easeInOutElastic,
        punch
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEaseType = EaseType.easeOutExpo;

    // What is tweened: type "move", "scale", "rotate", "value", "color", "punch" or "shake";
    // method "to", "by", "add", or for punch/shake the property ("position", "scale", "rotation").
    private string type;
    private string method;
    private Hashtable args;
    private float time;
    private float delay;
    private EaseType easeType;
    private LoopType loopType;
    private bool isLocal;

    private bool started;
    private bool restarting;
    private bool stopped;
    private bool paused;
    private bool reversed;
    private float delayElapsed;
    private float runningTime;
    private float lastEased;

    private Vector3 fromVector;
    private Vector3 toVector;
    private Vector3 amount;
    private Vector3 lastOffset;
    private Vector3[] pathPoints;
    private object fromValue;
    private object toValue;
    private object currentValue;
    private Renderer[] renderers;
    private float[] fromAlphas;
    private float toAlpha;

    // ------------------------------------------------------------------ public calls

    /// <summary>Builds the argument table from name/value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: an odd number of arguments was given; names and values must come in pairs.");
            return table;
        }
        for (int i = 0; i < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    /// <summary>"position" or "x"/"y"/"z", or "path" (Vector3[]) with "movetopath"; "islocal".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "move", "to");
    }

    /// <summary>Puts the object at the given position now and moves it back to where it was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        if (target == null)
            return;
        args = clean(args);
        bool local = getBool(args, "islocal", false);
        Transform t = target.transform;
        Vector3 original = local ? t.localPosition : t.position;
        Vector3 from = targetVector(args, "position", original);
        if (local)
            t.localPosition = from;
        else
            t.position = from;
        args["position"] = original;
        args.Remove("x");
        args.Remove("y");
        args.Remove("z");
        launch(target, args, "move", "to");
    }

    public static void MoveBy(GameObject target, Vector3 amount, float time)
    {
        launch(target, clean(Hash("amount", amount, "time", time)), "move", "by");
    }

    /// <summary>Translates by "amount" (or "x"/"y"/"z") in the object's own space.</summary>
    public static void MoveAdd(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "move", "add");
    }

    /// <summary>One damped step towards "position" (or "x"/"y"/"z"); "time" 0 goes straight there.</summary>
    public static void MoveUpdate(GameObject target, Hashtable args)
    {
        if (target == null)
            return;
        args = clean(args);
        bool local = getBool(args, "islocal", false);
        float fraction = stepFraction(getFloat(args, "time", DefaultTime));
        Transform t = target.transform;
        Vector3 current = local ? t.localPosition : t.position;
        Vector3 next = lerp(current, targetVector(args, "position", current), fraction);
        if (local)
            t.localPosition = next;
        else
            t.position = next;
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    /// <summary>Tweens localScale to "scale" (or "x"/"y"/"z").</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "scale", "to");
    }

    /// <summary>Sets localScale to "scale" (or "x"/"y"/"z") now and tweens it back.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        if (target == null)
            return;
        args = clean(args);
        Transform t = target.transform;
        Vector3 original = t.localScale;
        t.localScale = targetVector(args, "scale", original);
        args["scale"] = original;
        args.Remove("x");
        args.Remove("y");
        args.Remove("z");
        launch(target, args, "scale", "to");
    }

    /// <summary>Adds "amount" (or "x"/"y"/"z") to localScale over time.</summary>
    public static void ScaleAdd(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "scale", "add");
    }

    public static void ScaleUpdate(GameObject target, Vector3 scale, float time)
    {
        if (target == null)
            return;
        Transform t = target.transform;
        t.localScale = lerp(t.localScale, scale, stepFraction(time));
    }

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        RotateTo(target, Hash("rotation", rotation, "time", time));
    }

    /// <summary>Tweens the Euler angles to "rotation" (or "x"/"y"/"z") the short way round; "islocal".</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "rotate", "to");
    }

    /// <summary>Rotates by the given degrees around the object's own axes over time.</summary>
    public static void RotateAdd(GameObject target, Vector3 amount, float time)
    {
        launch(target, clean(Hash("amount", amount, "time", time)), "rotate", "add");
    }

    /// <summary>
    /// Tweens a value from "from" to "to" (float, Vector2, Vector3, Color or Rect; numbers of any
    /// kind count as float) and sends it to "onupdate" every frame.
    /// </summary>
    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = clean(args);
        if (!args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween.ValueTo needs both \"from\" and \"to\".");
            return;
        }
        iTween tween = launch(target, args, "value", "to");
        if (tween != null)
        {
            tween.fromValue = args["from"];
            tween.toValue = args["to"];
            tween.currentValue = tween.fromValue;
        }
    }

    /// <summary>Tweens the alpha of the material colour of every renderer of the object and its children.</summary>
    public static void FadeTo(GameObject target, float alpha, float time)
    {
        launch(target, clean(Hash("alpha", alpha, "time", time)), "color", "to");
    }

    /// <summary>One damped step of the renderers' alpha towards the given value; time 0 sets it.</summary>
    public static void FadeUpdate(GameObject target, float alpha, float time)
    {
        if (target == null)
            return;
        float fraction = stepFraction(time);
        foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
        {
            Material material = renderer.material;
            if (material == null)
                continue;
            Color color = material.color;
            color.a = color.a + (alpha - color.a) * fraction;
            material.color = color;
        }
    }

    /// <summary>Shakes localScale by "amount" (or "x"/"y"/"z") and lets it settle back.</summary>
    public static void PunchScale(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "punch", "scale");
    }

    /// <summary>Swings the rotation by "amount" (or "x"/"y"/"z") degrees and lets it settle back.</summary>
    public static void PunchRotation(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "punch", "rotation");
    }

    /// <summary>Knocks the position by "amount" (or "x"/"y"/"z") and lets it settle back.</summary>
    public static void PunchPosition(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "punch", "position");
    }

    /// <summary>Random jitter of up to "amount" (or "x"/"y"/"z") that fades out; ends where it started.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        launch(target, clean(args), "shake", "position");
    }

    /// <summary>Stops every tween on the object where it is.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in tweensOf(target, null))
            tween.dispose();
    }

    /// <summary>Stops the tweens whose kind starts with the given text, e.g. "move", "value", "moveto".</summary>
    public static void Stop(GameObject target, string type)
    {
        foreach (iTween tween in tweensOf(target, type))
            tween.dispose();
    }

    public static void Pause(GameObject target, string type)
    {
        foreach (iTween tween in tweensOf(target, type))
            tween.paused = true;
    }

    public static void Resume(GameObject target, string type)
    {
        foreach (iTween tween in tweensOf(target, type))
            tween.paused = false;
    }

    /// <summary>Editor gizmo drawing of a path: plain (nothing is drawn here).</summary>
    public static void DrawPath(Vector3[] path, Color color)
    {
    }

    // ------------------------------------------------------------------ the running tween

    private void Update()
    {
        if (stopped || paused)
            return;
        // The "ignoretimescale" argument is not read, so tweens here always advance by the scaled
        // Time.deltaTime; iTween uses unscaled real time when that argument is true.
        float deltaTime = Time.deltaTime;
        if (!started)
        {
            delayElapsed += deltaTime;
            if (delayElapsed < delay)
                return;
            deltaTime = delayElapsed - delay;
            if (!restarting)
            {
                if (!conflictCheck())
                    return;
                generateTargets();
            }
            started = true;
            callBack("onstart");
            if (stopped)
                return;
        }

        runningTime += deltaTime;
        if (time <= 0f || runningTime >= time)
        {
            complete();
            return;
        }
        float progress = runningTime / time;
        apply(reversed ? 1f - progress : progress);
        callBack("onupdate");
    }

    private void complete()
    {
        apply(reversed ? 0f : 1f);
        callBack("onupdate");
        if (stopped)
            return;
        if (loopType == LoopType.none)
        {
            dispose();
            callBack("oncomplete");
            return;
        }

        if (loopType == LoopType.pingPong)
        {
            reversed = !reversed;
        }
        else
        {
            if (method == "to")
                apply(0f);
            else
                lastEased = 0f;
        }
        runningTime = 0f;
        delayElapsed = 0f;
        started = false;
        restarting = true;
        callBack("oncomplete");
    }

    private void dispose()
    {
        if (stopped)
            return;
        stopped = true;
        Destroy(this);
    }

    // Another tween of the same kind already running on the object is replaced, unless it has the
    // very same arguments, in which case this one gives way. Returns false when this one gave way.
    private bool conflictCheck()
    {
        if (type == "value")
            return true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other == null || other == this || other.stopped || !other.started || other.type != type)
                continue;
            if ((type == "punch" || type == "shake") && other.method != method)
                continue;
            if (other.method == method && sameArguments(other.args, args))
            {
                dispose();
                return false;
            }
            other.dispose();
        }
        return true;
    }

    private void generateTargets()
    {
        Transform t = transform;
        switch (type)
        {
            case "move":
                if (method == "to")
                {
                    Vector3 current = isLocal ? t.localPosition : t.position;
                    // Only "path" and "movetopath" are read for a path move; iTween's
                    // "orienttopath", "looktarget" and "looktime" arguments have no effect in this
                    // stub, so the object is moved but never turned.
                    Vector3[] path = args["path"] as Vector3[];
                    if (path != null && path.Length > 0)
                    {
                        List<Vector3> nodes = new List<Vector3>();
                        if (getBool(args, "movetopath", true))
                            nodes.Add(current);
                        else
                            setPosition(path[0]);
                        nodes.AddRange(path);
                        pathPoints = pathControlPoints(nodes);
                    }
                    else
                    {
                        fromVector = current;
                        toVector = targetVector(args, "position", current);
                    }
                }
                else
                {
                    amount = amountVector(args);
                }
                break;
            case "scale":
                if (method == "to")
                {
                    fromVector = t.localScale;
                    toVector = targetVector(args, "scale", fromVector);
                }
                else
                {
                    amount = amountVector(args);
                }
                break;
            case "rotate":
                if (method == "to")
                {
                    fromVector = isLocal ? t.localEulerAngles : t.eulerAngles;
                    Vector3 goal = targetVector(args, "rotation", fromVector);
                    toVector = new Vector3(
                        fromVector.x + deltaAngle(fromVector.x, goal.x),
                        fromVector.y + deltaAngle(fromVector.y, goal.y),
                        fromVector.z + deltaAngle(fromVector.z, goal.z));
                }
                else
                {
                    amount = amountVector(args);
                }
                break;
            case "color":
                // The "includechildren" argument is not read: the alpha of child renderers is
                // always tweened too, while iTween leaves the children alone when
                // "includechildren" is false.
                renderers = GetComponentsInChildren<Renderer>(true);
                fromAlphas = new float[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                {
                    Material material = renderers[i].material;
                    fromAlphas[i] = material != null ? material.color.a : 1f;
                }
                toAlpha = getFloat(args, "alpha", 1f);
                break;
            case "punch":
                amount = amountVector(args);
                fromVector = t.localScale;
                lastOffset = Vector3.zero;
                break;
            case "shake":
                amount = amountVector(args);
                fromVector = isLocal ? t.localPosition : t.position;
                break;
        }
    }

    // progress: 0..1 along the tween (already reversed for the way back of a ping-pong).
    private void apply(float progress)
    {
        Transform t = transform;
        float eased = ease(easeType, progress);
        switch (type)
        {
            case "move":
                if (method == "to")
                {
                    setPosition(pathPoints != null ? pathPoint(pathPoints, eased) : lerp(fromVector, toVector, eased));
                }
                else
                {
                    // The "space" argument is not read, so "by" and "add" moves always translate
                    // in the object's own axes; iTween takes Space.World from "space" when given.
                    t.Translate(amount * (eased - lastEased), Space.Self);
                    lastEased = eased;
                }
                break;
            case "scale":
                if (method == "to")
                {
                    t.localScale = lerp(fromVector, toVector, eased);
                }
                else
                {
                    t.localScale = t.localScale + amount * (eased - lastEased);
                    lastEased = eased;
                }
                break;
            case "rotate":
                if (method == "to")
                {
                    Vector3 angles = lerp(fromVector, toVector, eased);
                    if (isLocal)
                        t.localEulerAngles = angles;
                    else
                        t.eulerAngles = angles;
                }
                else
                {
                    t.Rotate(amount * (eased - lastEased), Space.Self);
                    lastEased = eased;
                }
                break;
            case "value":
                currentValue = interpolate(fromValue, toValue, eased);
                break;
            case "color":
                for (int i = 0; i < renderers.Length; i++)
                {
                    if (renderers[i] == null)
                        continue;
                    Material material = renderers[i].material;
                    if (material == null)
                        continue;
                    Color color = material.color;
                    color.a = fromAlphas[i] + (toAlpha - fromAlphas[i]) * eased;
                    material.color = color;
                }
                break;
            case "punch":
            {
                // Punches follow their own settling curve; the ease type does not apply.
                Vector3 offset = amount * punchCurve(progress);
                if (method == "scale")
                    t.localScale = fromVector + offset;
                else if (method == "rotation")
                    t.Rotate(offset - lastOffset, Space.Self);
                else
                    t.Translate(offset - lastOffset, Space.Self);
                lastOffset = offset;
                break;
            }
            case "shake":
            {
                Vector3 position = fromVector;
                if (progress < 1f)
                {
                    float left = 1f - progress;
                    position += new Vector3(
                        UnityEngine.Random.Range(-amount.x, amount.x) * left,
                        UnityEngine.Random.Range(-amount.y, amount.y) * left,
                        UnityEngine.Random.Range(-amount.z, amount.z) * left);
                }
                setPosition(position);
                break;
            }
        }
    }

    private void setPosition(Vector3 position)
    {
        if (isLocal)
            transform.localPosition = position;
        else
            transform.position = position;
    }

    private void callBack(string callback)
    {
        string methodName = args[callback] as string;
        if (string.IsNullOrEmpty(methodName))
            return;
        GameObject receiver = args.Contains(callback + "target") ? args[callback + "target"] as GameObject : gameObject;
        if (receiver == null)
            return;
        if (callback == "onupdate" && type == "value")
            receiver.SendMessage(methodName, currentValue, SendMessageOptions.DontRequireReceiver);
        else if (args.Contains(callback + "params"))
            receiver.SendMessage(methodName, args[callback + "params"], SendMessageOptions.DontRequireReceiver);
        else
            receiver.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
    }

    // ------------------------------------------------------------------ helpers

    private static iTween launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null)
        {
            Debug.LogError("iTween." + type + method + ": the target GameObject is null.");
            return null;
        }
        iTween tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.method = method;
        tween.args = args;
        // Only "time" sets the duration; iTween also accepts "speed" and then works the time out
        // from the distance to cover, but a "speed" given here is ignored and the 1 s default
        // stays.
        tween.time = getFloat(args, "time", DefaultTime);
        tween.delay = getFloat(args, "delay", 0f);
        tween.easeType = args.Contains("easetype") ? toEnum(args["easetype"], DefaultEaseType) : DefaultEaseType;
        tween.loopType = args.Contains("looptype") ? toEnum(args["looptype"], LoopType.none) : LoopType.none;
        tween.isLocal = getBool(args, "islocal", false);
        return tween;
    }

    // Copy with lower-case names; ints and doubles become floats (not in "...params", which go to
    // the callbacks as given).
    private static Hashtable clean(Hashtable args)
    {
        Hashtable result = new Hashtable();
        if (args == null)
            return result;
        foreach (DictionaryEntry entry in args)
        {
            string key = entry.Key.ToString().ToLowerInvariant();
            object value = entry.Value;
            if (!key.EndsWith("params") && (value is int || value is double || value is long || value is short || value is decimal))
                value = Convert.ToSingle(value);
            result[key] = value;
        }
        return result;
    }

    private static List<iTween> tweensOf(GameObject target, string type)
    {
        List<iTween> list = new List<iTween>();
        if (target == null)
            return list;
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            if (tween == null || tween.stopped)
                continue;
            if (type == null || (tween.type + tween.method).StartsWith(type, StringComparison.OrdinalIgnoreCase))
                list.Add(tween);
        }
        return list;
    }

    private static bool sameArguments(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count)
            return false;
        foreach (DictionaryEntry entry in a)
        {
            if (!b.Contains(entry.Key) || !object.Equals(entry.Value, b[entry.Key]))
                return false;
        }
        return true;
    }

    private static float getFloat(Hashtable args, string key, float fallback)
    {
        object value = args[key];
        return value is float ? (float)value : fallback;
    }

    private static bool getBool(Hashtable args, string key, bool fallback)
    {
        object value = args[key];
        return value is bool ? (bool)value : fallback;
    }

    private static T toEnum<T>(object value, T fallback) where T : struct
    {
        if (value is T)
            return (T)value;
        T parsed;
        if (value is string && Enum.TryParse((string)value, true, out parsed))
            return parsed;
        if (value is float)
            return (T)Enum.ToObject(typeof(T), (int)(float)value);
        return fallback;
    }

    // The Vector3 under key, else the current value with "x"/"y"/"z" put in.
    private static Vector3 targetVector(Hashtable args, string key, Vector3 current)
    {
        if (args[key] is Vector3)
            return (Vector3)args[key];
        Vector3 result = current;
        result.x = getFloat(args, "x", result.x);
        result.y = getFloat(args, "y", result.y);
        result.z = getFloat(args, "z", result.z);
        return result;
    }

    // "amount", else "x"/"y"/"z" (missing ones are 0).
    private static Vector3 amountVector(Hashtable args)
    {
        if (args["amount"] is Vector3)
            return (Vector3)args["amount"];
        return new Vector3(getFloat(args, "x", 0f), getFloat(args, "y", 0f), getFloat(args, "z", 0f));
    }

    private static float stepFraction(float time)
    {
        if (time <= 0f)
            return 1f;
        return Math.Min(1f, Math.Max(0f, Time.deltaTime / time));
    }

    private static Vector3 lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    private static float deltaAngle(float from, float to)
    {
        float delta = (to - from) % 360f;
        if (delta > 180f)
            delta -= 360f;
        else if (delta < -180f)
            delta += 360f;
        return delta;
    }

    private static object interpolate(object from, object to, float t)
    {
        if (from is float && to is float)
        {
            float a = (float)from, b = (float)to;
            return a + (b - a) * t;
        }
        if (from is Vector2 && to is Vector2)
        {
            Vector2 a = (Vector2)from, b = (Vector2)to;
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
        if (from is Vector3 && to is Vector3)
            return lerp((Vector3)from, (Vector3)to, t);
        if (from is Color && to is Color)
        {
            Color a = (Color)from, b = (Color)to;
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        if (from is Rect && to is Rect)
        {
            Rect a = (Rect)from, b = (Rect)to;
            return new Rect(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.width + (b.width - a.width) * t, a.height + (b.height - a.height) * t);
        }
        return t < 1f ? from : to;
    }

    // Catmull-Rom control points: the nodes plus one mirrored point at each end, so the curve
    // passes through every node from the first to the last.
    private static Vector3[] pathControlPoints(List<Vector3> nodes)
    {
        if (nodes.Count == 1)
            nodes.Add(nodes[0]);
        Vector3[] points = new Vector3[nodes.Count + 2];
        for (int i = 0; i < nodes.Count; i++)
            points[i + 1] = nodes[i];
        int last = points.Length - 1;
        points[0] = points[1] + (points[1] - points[2]);
        points[last] = points[last - 1] + (points[last - 1] - points[last - 2]);
        return points;
    }

    private static Vector3 pathPoint(Vector3[] points, float t)
    {
        int sections = points.Length - 3;
        int section = Math.Max(0, Math.Min((int)Math.Floor(t * sections), sections - 1));
        float u = t * sections - section;
        Vector3 a = points[section], b = points[section + 1], c = points[section + 2], d = points[section + 3];
        float u2 = u * u, u3 = u2 * u;
        return 0.5f * ((-a + 3f * b - 3f * c + d) * u3 + (2f * a - 5f * b + 4f * c - d) * u2 + (-a + c) * u + 2f * b);
    }

    // A swing that dies away: 0 at the start and at the end.
    private static float punchCurve(float t)
    {
        if (t <= 0f || t >= 1f)
            return 0f;
        return (float)(Math.Pow(2.0, -10.0 * t) * Math.Sin(t * 2.0 * Math.PI / 0.3));
    }

    private static float bounceOut(float t)
    {
        const float n = 7.5625f;
        const float d = 2.75f;
        if (t < 1f / d)
            return n * t * t;
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return n * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return n * t * t + 0.9375f;
        }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    /// <summary>The easing curve: 0 at t = 0, 1 at t = 1 (back, elastic and spring overshoot in between).</summary>
    private static float ease(EaseType type, float t)
    {
        double x = t;
        const double back = 1.70158;
        const double backInOut = back * 1.525;
        switch (type)
        {
            case EaseType.easeInQuad: return (float)(x * x);
            case EaseType.easeOutQuad: return (float)(1 - (1 - x) * (1 - x));
            case EaseType.easeInOutQuad: return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
            case EaseType.easeInCubic: return (float)(x * x * x);
            case EaseType.easeOutCubic: return (float)(1 - Math.Pow(1 - x, 3));
            case EaseType.easeInOutCubic: return (float)(x < 0.5 ? 4 * x * x * x : 1 - Math.Pow(-2 * x + 2, 3) / 2);
            case EaseType.easeInQuart: return (float)Math.Pow(x, 4);
            case EaseType.easeOutQuart: return (float)(1 - Math.Pow(1 - x, 4));
            case EaseType.easeInOutQuart: return (float)(x < 0.5 ? 8 * Math.Pow(x, 4) : 1 - Math.Pow(-2 * x + 2, 4) / 2);
            case EaseType.easeInQuint: return (float)Math.Pow(x, 5);
            case EaseType.easeOutQuint: return (float)(1 - Math.Pow(1 - x, 5));
            case EaseType.easeInOutQuint: return (float)(x < 0.5 ? 16 * Math.Pow(x, 5) : 1 - Math.Pow(-2 * x + 2, 5) / 2);
            case EaseType.easeInSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
            case EaseType.easeOutSine: return (float)Math.Sin(x * Math.PI / 2);
            case EaseType.easeInOutSine: return (float)(-(Math.Cos(Math.PI * x) - 1) / 2);
            case EaseType.easeInExpo: return (float)(x <= 0 ? 0 : Math.Pow(2, 10 * x - 10));
            case EaseType.easeOutExpo: return (float)(x >= 1 ? 1 : 1 - Math.Pow(2, -10 * x));
            case EaseType.easeInOutExpo:
                if (x <= 0) return 0f;
                if (x >= 1) return 1f;
                return (float)(x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, -20 * x + 10)) / 2);
            case EaseType.easeInCirc: return (float)(1 - Math.Sqrt(Math.Max(0, 1 - x * x)));
            case EaseType.easeOutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (x - 1) * (x - 1)));
            case EaseType.easeInOutCirc:
                return (float)(x < 0.5
                    ? (1 - Math.Sqrt(Math.Max(0, 1 - 4 * x * x))) / 2
                    : (Math.Sqrt(Math.Max(0, 1 - Math.Pow(-2 * x + 2, 2))) + 1) / 2);
            case EaseType.linear: return t;
            case EaseType.spring: return (float)(1 - Math.Cos(x * Math.PI * 4.5) * Math.Exp(-6 * x));
            case EaseType.easeInBounce: return 1f - bounceOut(1f - t);
            case EaseType.easeOutBounce: return bounceOut(t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - bounceOut(1f - 2f * t)) / 2f : (1f + bounceOut(2f * t - 1f)) / 2f;
            case EaseType.easeInBack: return (float)((back + 1) * x * x * x - back * x * x);
            case EaseType.easeOutBack: return (float)(1 + (back + 1) * Math.Pow(x - 1, 3) + back * Math.Pow(x - 1, 2));
            case EaseType.easeInOutBack:
                return (float)(x < 0.5
                    ? Math.Pow(2 * x, 2) * ((backInOut + 1) * 2 * x - backInOut) / 2
                    : (Math.Pow(2 * x - 2, 2) * ((backInOut + 1) * (2 * x - 2) + backInOut) + 2) / 2);
            case EaseType.easeInElastic:
                if (x <= 0) return 0f;
                if (x >= 1) return 1f;
                return (float)(-Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * (2 * Math.PI / 3)));
            case EaseType.easeOutElastic:
                if (x <= 0) return 0f;
                if (x >= 1) return 1f;
                return (float)(Math.Pow(2, -10 * x) * Math.Sin((10 * x - 0.75) * (2 * Math.PI / 3)) + 1);
            case EaseType.easeInOutElastic:
                if (x <= 0) return 0f;
                if (x >= 1) return 1f;
                return (float)(x < 0.5
                    ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * (2 * Math.PI / 4.5))) / 2
                    : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * (2 * Math.PI / 4.5)) / 2 + 1);
            case EaseType.punch: return punchCurve(t);
            default: return t;
        }
    }
}
