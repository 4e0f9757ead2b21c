// Stand-in for TouchScript's TouchManager (small working replacement of TouchScript; see README).
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Events;
using TouchScript.Gestures;
using TouchScript.Hit;

namespace TouchScript
{
    /// <summary>
    /// Turns UnityEngine.Input into touches and hands them to the gestures.
    ///
    /// Each frame (Update) it reads Input.touches, or the mouse as one touch while the left button
    /// is held and there are no touches. A touch that lands is hit-tested through the screen
    /// cameras, highest depth first: Physics.RaycastAll along camera.ScreenPointToRay, nearest
    /// collider first; the HitTest components of a hit object may let the touch pass through
    /// (Miss) or drop it (Discard). The hit transform becomes the touch's Target, and every enabled
    /// Gesture on the target and on its parents receives the touch until it ends. Moves, ends and
    /// cancels go to the same gestures. TouchesBegan/Moved/Ended/Cancelled report the frame's
    /// touches to any listener before the gestures see them.
    /// </summary>
    public class TouchManager : MonoBehaviour
    {
        private const int MouseSource = int.MinValue;

        private static TouchManager instance;
        private static int nextTouchId;

        public event EventHandler<TouchEventArgs> TouchesBegan;
        public event EventHandler<TouchEventArgs> TouchesMoved;
        public event EventHandler<TouchEventArgs> TouchesEnded;
        public event EventHandler<TouchEventArgs> TouchesCancelled;

        // Touches on the screen, in the order they landed.
        private readonly List<TouchPoint> touches = new List<TouchPoint>();
        // Input source (finger id, or MouseSource) -> its touch.
        private readonly Dictionary<int, TouchPoint> bySource = new Dictionary<int, TouchPoint>();
        // Sources whose touch was cancelled: ignored until the finger lifts.
        private readonly HashSet<int> cancelledSources = new HashSet<int>();
        // Touch -> gestures that received it; gesture -> the touches it holds.
        private readonly Dictionary<TouchPoint, List<Gesture>> touchGestures = new Dictionary<TouchPoint, List<Gesture>>();
        private readonly Dictionary<Gesture, List<TouchPoint>> gestureTouches = new Dictionary<Gesture, List<TouchPoint>>();

        /// <summary>The scene's TouchManager; one is created on a new GameObject when there is none.</summary>
        public static TouchManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<TouchManager>();
                    if (instance == null)
                    {
                        GameObject go = new GameObject("TouchManager");
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<TouchManager>();
                    }
                }
                return instance;
            }
        }

        /// <summary>Touches currently on the screen, oldest first.</summary>
        public IList<TouchPoint> Touches
        {
            get { return touches.AsReadOnly(); }
        }

        public int TouchesCount
        {
            get { return touches.Count; }
        }

        /// <summary>Ends the touch with this id as cancelled; the finger is ignored until it lifts.</summary>
        public void CancelTouch(int id)
        {
            TouchPoint touch = touches.Find(t => t.Id == id);
            if (touch == null)
                return;
            foreach (KeyValuePair<int, TouchPoint> pair in bySource)
            {
                if (pair.Value == touch)
                {
                    cancelledSources.Add(pair.Key);
                    bySource.Remove(pair.Key);
                    break;
                }
            }
            List<TouchPoint> cancelled = new List<TouchPoint> { touch };
            endTouches(cancelled, true);
        }

        private void Awake()
        {
            if (instance == null)
                instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        private void Update()
        {
            if (instance != this)
                return;
            processInput();
        }

        internal IList<TouchPoint> GetGestureTouches(Gesture gesture)
        {
            List<TouchPoint> list;
            if (gestureTouches.TryGetValue(gesture, out list))
                return list.AsReadOnly();
            return Array.Empty<TouchPoint>();
        }

        private void processInput()
        {
            float now = Time.time;
            foreach (TouchPoint touch in touches)
                touch.PreviousPosition = touch.Position;

            List<TouchPoint> began = new List<TouchPoint>();
            List<TouchPoint> moved = new List<TouchPoint>();
            List<TouchPoint> ended = new List<TouchPoint>();
            List<TouchPoint> cancelled = new List<TouchPoint>();
            HashSet<int> seen = new HashSet<int>();

            // This stub reads UnityEngine.Input itself, both the touches and the left mouse
            // button. Real TouchScript instead receives touches from input source components added
            // to the scene.
            int count = Input.touchCount;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    Touch input = Input.GetTouch(i);
                    TouchPhase phase = input.phase;
                    readSource(input.fingerId, input.position,
                        phase == TouchPhase.Ended || phase == TouchPhase.Canceled, phase == TouchPhase.Canceled,
                        now, seen, began, moved, ended, cancelled);
                }
            }
            else if (Input.GetMouseButton(0))
            {
                Vector3 mouse = Input.mousePosition;
                readSource(MouseSource, new Vector2(mouse.x, mouse.y), false, false, now, seen, began, moved, ended, cancelled);
            }

            // A source that is no longer reported has lifted.
            List<int> gone = new List<int>();
            foreach (KeyValuePair<int, TouchPoint> pair in bySource)
            {
                if (!seen.Contains(pair.Key))
                    gone.Add(pair.Key);
            }
            foreach (int source in gone)
            {
                ended.Add(bySource[source]);
                bySource.Remove(source);
            }
            cancelledSources.RemoveWhere(source => !seen.Contains(source));

            if (began.Count > 0)
                beginTouches(began);
            if (moved.Count > 0)
                moveTouches(moved);
            if (ended.Count > 0)
                endTouches(ended, false);
            if (cancelled.Count > 0)
                endTouches(cancelled, true);
        }

        private void readSource(int source, Vector2 position, bool isEnd, bool isCancel, float now,
            HashSet<int> seen, List<TouchPoint> began, List<TouchPoint> moved, List<TouchPoint> ended, List<TouchPoint> cancelled)
        {
            seen.Add(source);
            if (cancelledSources.Contains(source))
            {
                if (isEnd)
                    cancelledSources.Remove(source);
                return;
            }

            // A finger already down continues its touch whatever phase it reports (a host may leave
            // the phase at Began); a finger not yet known lands now whatever its phase.
            TouchPoint touch;
            bySource.TryGetValue(source, out touch);
            if (touch == null)
            {
                if (isCancel)
                    return;
                touch = new TouchPoint(nextTouchId++, position);
                began.Add(touch);
                if (isEnd)
                    ended.Add(touch); // landed and lifted within one frame
                else
                    bySource[source] = touch;
                return;
            }

            if (touch.Position != position)
            {
                touch.Position = position;
                touch.AddHistory(now, position);
                moved.Add(touch);
            }
            if (isEnd)
            {
                bySource.Remove(source);
                (isCancel ? cancelled : ended).Add(touch);
            }
        }

        private void beginTouches(List<TouchPoint> began)
        {
            List<Gesture> order = new List<Gesture>();
            Dictionary<Gesture, List<TouchPoint>> perGesture = new Dictionary<Gesture, List<TouchPoint>>();
            foreach (TouchPoint touch in began)
            {
                hitTest(touch);
                touches.Add(touch);
                List<Gesture> receivers = new List<Gesture>();
                for (UnityEngine.Transform t = touch.Target; t != null; t = t.parent)
                {
                    foreach (Gesture gesture in t.GetComponents<Gesture>())
                    {
                        if (gesture == null || !gesture.enabled || !gesture.gameObject.activeInHierarchy)
                            continue;
                        receivers.Add(gesture);
                        List<TouchPoint> held;
                        if (!gestureTouches.TryGetValue(gesture, out held))
                            gestureTouches[gesture] = held = new List<TouchPoint>();
                        held.Add(touch);
                        List<TouchPoint> batch;
                        if (!perGesture.TryGetValue(gesture, out batch))
                        {
                            perGesture[gesture] = batch = new List<TouchPoint>();
                            order.Add(gesture);
                        }
                        batch.Add(touch);
                    }
                }
                touchGestures[touch] = receivers;
            }

            raise(TouchesBegan, began);
            foreach (Gesture gesture in order)
            {
                if (gesture != null)
                    deliver(gesture.HandleTouchesBegan, perGesture[gesture]);
            }
        }

        private void moveTouches(List<TouchPoint> moved)
        {
            List<Gesture> order;
            Dictionary<Gesture, List<TouchPoint>> perGesture = groupByGesture(moved, out order);
            raise(TouchesMoved, moved);
            foreach (Gesture gesture in order)
            {
                if (gesture != null)
                    deliver(gesture.HandleTouchesMoved, perGesture[gesture]);
            }
        }

        private void endTouches(List<TouchPoint> list, bool cancel)
        {
            List<Gesture> order;
            Dictionary<Gesture, List<TouchPoint>> perGesture = groupByGesture(list, out order);
            foreach (TouchPoint touch in list)
            {
                touches.Remove(touch);
                touchGestures.Remove(touch);
            }
            foreach (Gesture gesture in order)
            {
                List<TouchPoint> held;
                if (gestureTouches.TryGetValue(gesture, out held))
                {
                    held.RemoveAll(t => perGesture[gesture].Contains(t));
                    if (held.Count == 0)
                        gestureTouches.Remove(gesture);
                }
            }

            raise(cancel ? TouchesCancelled : TouchesEnded, list);
            foreach (Gesture gesture in order)
            {
                if (gesture == null)
                    continue;
                if (cancel)
                    deliver(gesture.HandleTouchesCancelled, perGesture[gesture]);
                else
                    deliver(gesture.HandleTouchesEnded, perGesture[gesture]);
            }

            // A gesture left without touches goes back to Possible.
            foreach (Gesture gesture in order)
            {
                if (gesture != null && !gestureTouches.ContainsKey(gesture))
                    deliver(unused => gesture.HandleAllTouchesGone(), null);
            }
        }

        private Dictionary<Gesture, List<TouchPoint>> groupByGesture(List<TouchPoint> list, out List<Gesture> order)
        {
            order = new List<Gesture>();
            Dictionary<Gesture, List<TouchPoint>> perGesture = new Dictionary<Gesture, List<TouchPoint>>();
            foreach (TouchPoint touch in list)
            {
                List<Gesture> receivers;
                if (!touchGestures.TryGetValue(touch, out receivers))
                    continue;
                foreach (Gesture gesture in receivers)
                {
                    List<TouchPoint> batch;
                    if (!perGesture.TryGetValue(gesture, out batch))
                    {
                        perGesture[gesture] = batch = new List<TouchPoint>();
                        order.Add(gesture);
                    }
                    batch.Add(touch);
                }
            }
            return perGesture;
        }

        private void hitTest(TouchPoint touch)
        {
            List<Camera> cameras = new List<Camera>();
            foreach (Camera camera in Camera.allCameras)
            {
                if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.targetTexture == null)
                    cameras.Add(camera);
            }
            cameras.Sort((a, b) => b.depth.CompareTo(a.depth));

            Camera main = Camera.main;
            touch.Layer = new TouchLayer(main != null ? main : (cameras.Count > 0 ? cameras[0] : null));

            foreach (Camera camera in cameras)
            {
                Ray ray = camera.ScreenPointToRay(new Vector3(touch.Position.x, touch.Position.y, 0f));
                RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, camera.cullingMask);
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider == null)
                        continue;
                    HitTest.ObjectHitResult result = checkHitTests(hit);
                    if (result == HitTest.ObjectHitResult.Discard)
                        return;
                    if (result == HitTest.ObjectHitResult.Hit)
                    {
                        touch.Hit = hit;
                        touch.Target = hit.collider.transform;
                        touch.Layer = new TouchLayer(camera);
                        return;
                    }
                }
            }
        }

        private static HitTest.ObjectHitResult checkHitTests(RaycastHit hit)
        {
            HitTest.ObjectHitResult result = HitTest.ObjectHitResult.Hit;
            foreach (HitTest test in hit.collider.GetComponents<HitTest>())
            {
                if (test == null || !test.enabled)
                    continue;
                HitTest.ObjectHitResult r = test.IsHit(hit);
                if (r == HitTest.ObjectHitResult.Discard)
                    return r;
                if (r == HitTest.ObjectHitResult.Miss)
                    result = r;
            }
            return result;
        }

        private void raise(EventHandler<TouchEventArgs> handler, List<TouchPoint> list)
        {
            if (handler == null)
                return;
            try
            {
                handler(this, new TouchEventArgs(list.AsReadOnly()));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // A failing handler is logged and does not stop the other gestures.
        private static void deliver(Action<IList<TouchPoint>> action, IList<TouchPoint> list)
        {
            try
            {
                action(list);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
