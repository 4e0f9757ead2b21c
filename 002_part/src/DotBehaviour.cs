using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TouchScript.Gestures.Simple;
using TouchScript;
using System;

/// <summary>
/// One connect-the-dots dot; takes touches, hands them to the controller and draws a line to the
/// dot it is linked to.
/// </summary>
public class DotBehaviour : MonoBehaviour
{
    private Text _textUI = null;               // TextUI reference in order to show the letter.
    private RawImage _dotRawImage = null;      // RawImage reference
    private LineRenderer _lineRenderer = null; // LineRenderer reference (Draw Lines)

    public int indice;                          // indice.
    public float lenghtLine = 0;                // Distance between a dot with the next one.

    /// <summary>
    /// -1 means not linked; Draw and DrawLines skip unlinked dots.
    /// </summary>
    public int indiceLinked = -1;               // The index of the connected dot.

    private DotConnectController _module = null; // Reference to the class that handles it all.
    private DotConnectController module // Property with lazy initialization
    {
        get
        {
            if (_module == null)
            {
                // Assumes the controller sits on the dot's grandparent when Init has not set it.
                _module = transform.parent.parent.GetComponent<DotConnectController>();
            }
            
            return _module;
        }
        set
        {
            _module = value;
        }
    }


    private MetaGesture meta = null;            // The touch gesture this dot added and listens to.

    private BoxCollider _myCollider = null;
    public BoxCollider myCollider
    {
        get
        {
            if(_myCollider == null)
                _myCollider = GetComponent<BoxCollider>();   // Collider 
            return _myCollider;
        }
    }

    public RawImage dotRawImage
    {
        get
        {
            if(_dotRawImage == null)
            _dotRawImage = transform.FindChild("DotImage").GetComponent<RawImage>();
            return _dotRawImage;
        }
    }

    public Text textUI
    {
        get
        {
            if(_textUI == null)// lazy inicialization
            {
                _textUI = transform.FindChild("Label").GetComponent<Text>();
            }
            return _textUI;
        }
    }



    public LineRenderer lineRenderer
    {
        get
        {
            if (_lineRenderer == null)
            {
                _lineRenderer = transform.FindChild("LineRenderer").GetComponent<LineRenderer>();
            }

            if (_lineRenderer == null)
            {
                UnifyDebugger.LogError("LineRenderer component not found!");
            }
            return _lineRenderer;
        }
    }

    /// <summary>
    /// Initializes the dot by link it to the module and assign it's indice.
    /// </summary>
    /// <param name="_dotConnectController">Reference to the Module</param>
    /// <param name="_indice">Index</param>
    public void Init(DotConnectController _dotConnectController, int _indice)
    {
        module = _dotConnectController;
        indice = _indice;
    }

    void OnEnable()
    {
        // Refreshes 30 times a second; the coroutine never exits and stops only when the object is
        // disabled.
        StartCoroutine(DrawLines(30));
        // The gesture is added on the first enable only, so enabling again adds no more handlers
        // and each touch is reported once.
        if (meta != null) return;
        meta = gameObject.AddComponent<MetaGesture>();
        meta.TouchPointBegan += OnTouchBegan;
        meta.TouchPointMoved += OnTouchMoved;
        meta.TouchPointEnded += OnTouchEnded;
        meta.TouchPointCancelled += OnTouchCancelled;




    }

    /// <summary>
    ///  DrawLines at specific frequency and controls the colliders;
    /// </summary>
    /// <param name="frequency">Refresh frequency</param>
    /// <returns></returns>
    IEnumerator DrawLines(float frequency)
    {
        while(true)
        {
            // If i'm linked, I will show the line.
            if (indiceLinked != -1)
                Draw();

            if (!(module.allowTurnOffDots))
            {
                
                // I will enable the collider if the lenghtElements are equal to me or 
                // we are on linking mode and i belong to the sequence (in a circuit the first dot follows the last).
                if (module.GetLinksNumber == indice && module.Sequential || module.indiceStackInput.Count > 0 && (module.indiceStackInput.Peek() + 1 == indice || module.allowCircuit && indice == 0 && module.indiceStackInput.Peek() == module.PointsNumber - 1))
                {

                    myCollider.enabled = true;
                }
                else
                {
                    myCollider.enabled = false;
                }
            }else
            {// enable allways if we are in allowTurnOffDots=true (default)
                // With turning off allowed, every dot stays touchable so a link can be undone.
                myCollider.enabled = true;
            }   
            // With a frequency of 30 this waits about 0.033 seconds.
            yield return new WaitForSeconds(1.0f / frequency);
        }
    }

    /// <summary>
    /// Sets a link to another dot
    /// </summary>
    /// <param name="initialPoint"> Point where link is starting </param>
    public void SetLink(int initialPoint)
    {
        //I'm linked with _indiceLinked
        indiceLinked = initialPoint;
    }

    /// <summary>
    /// Draws a line towars the Dot that we're linked.
    /// </summary>
    public void Draw()
    {
        if (indiceLinked != -1)
        {
            lineRenderer.SetVertexCount(2);

            //Calculate the position.
            Vector3 initPont = new Vector3(module.GetDotsBehaviours[indiceLinked].transform.position.x, module.GetDotsBehaviours[indiceLinked].transform.position.y, module.GetDotsBehaviours[indiceLinked].transform.position.z + 5);

            //[0] - Position initial
            lineRenderer.SetPosition(0, initPont);
            //[1] - Position end
            lineRenderer.SetPosition(1, transform.position);


            //Estimate the distance between the dots
            lenghtLine = Vector3.Distance(initPont, transform.position);
        }
    }

    /// <summary>
    /// Hides a line and chancel the link.
    /// </summary>
    public void EraseLine()
    {
        //links erased!
        indiceLinked = -1;
        // Zero vertices hides the line without disabling the renderer.
        lineRenderer.SetVertexCount(0);
    }

    private void OnTouchCancelled(object sender, MetaGestureEventArgs args)
    {
        if (module.debug)
            UnifyDebugger.Log("OnTouchCancelled indice=" + indice);
    }

    private void OnTouchBegan(object sender, MetaGestureEventArgs args)
    {
        //Log
        if (module.debug)
            UnifyDebugger.Log("OnTouchBegan indice= " + indice);
        // false marks a touch start; OnTouchEnded sends true.
        module.Touch(indice, false);
        UnifyDebugger.Log("OnTouchBegan=" + indice);
    }

    private void OnTouchMoved(object sender, MetaGestureEventArgs args)
    {
        // Dragging across dots links them only in direct mode and while a link is in progress.
        if (module.allowDirectMode && module.isLinking)
        {
            UnifyDebugger.Log("OnTouchMoved");
            RaycastHit hit;
            Ray ray = args.TouchPoint.Layer.Camera.ScreenPointToRay((Vector3)args.TouchPoint.Position);

            // Cast a ray to see what dot the mouse is over
            if (Physics.Raycast(ray,out hit))
            {
                // Select the dot
                DotBehaviour go = hit.collider.transform.GetComponent<DotBehaviour>();

                // If is not null and we are in line
                if (go != null )
                {
                    if (module.debug)
                        UnifyDebugger.Log("Direct Mode detected a Dot indice=" + go.indice);
                    
                    // If we have allowed multiple lines at the time
                    if (module.allowTurnOffDots)
                    { 
                        //If we over the dot that we have started the lenghtSegments
                        if (module.indiceStackInput.Peek() == go.indice)
                        {
                            if (module.debug)
                                UnifyDebugger.Log("Direct Mode allowTurnOffDots=> dislink");
                           //disconnect link
                            int IndexPointInitial = module.GetInitialLink(go.indice);
                            // A dot that nothing links into has no predecessor: the drag goes on.
                            if (IndexPointInitial == -1)
                                return;
                            module.EndLinking();
                            module.unLink(IndexPointInitial, go.indice);
                            module.BeginLinking(IndexPointInitial);
                        }
                        else
                        {
                            if (module.debug)
                                UnifyDebugger.Log("Direct Mode allowTurnOffDots => not dislink ");
                        }
                        // With turning off allowed, dragging never makes new links.
                        return;
                    }

                    //If it's the initial point, do nothing !
                    if (module.indiceStackInput.Peek() == go.indice)
                    {
                        return;
                    }
                        UnifyDebugger.Log("linking initial=" + module.indiceStackInput.Peek());
                    // If the next dot is not the next on the list, nor the FIRST one after the last one with
                    // Circuit configuration allowed, do nothing !
                    if (module.indiceStackInput.Peek() + 1 != go.indice && !(module.indiceStackInput.Peek() == module.PointsNumber - 1 && go.indice == 0 && module.allowCircuit))
                    {
                        if (module.debug)
                            UnifyDebugger.Log("Direct Mode allowTurnOffDots => not link not valid sequence initial=" + module.GetEndLink(module.indiceStackInput.Peek()) + " end="+go.indice);   
                        return;
                    }
                    // else , configure that link (The first dot doesnt have a line.)
                    module.FinishLink();
                    module.BeginLinking(go.indice);

                }
                else
                {
                    if (module.debug)
                        UnifyDebugger.Log("Direct Mode detected a nothing");
                }
                
            }

        }
    }


    private void OnTouchEnded(object sender, MetaGestureEventArgs args)
    {
        //Logging
        if (module.dotConnectMode == DotConnectController.DotConnectMode.TAP)
        {
            if (module.debug){
                UnifyDebugger.Log("mode tap touchend turn off");
            }
            return;
        }
            RaycastHit hit;

            // direct mode
            Ray ray = args.TouchPoint.Layer.Camera.ScreenPointToRay((Vector3)args.TouchPoint.Position);
            if (Physics.Raycast(ray, out hit))
            {
                // Select the dot
                DotBehaviour dot = hit.collider.transform.GetComponent<DotBehaviour>();

                //If it's a dot
                if (dot != null)
                {
                    // IF i'm linking and it's the point initial Oi we dont allow turnoff dots => END LINK
                    if (module.indiceStackInput.Count > 0 && dot.indice == module.indiceStackInput.Peek() && module.allowTurnOffDots)
                    {
                        module.EndLinking();
                    }
                    module.Touch(dot.indice, true);
                }
                else// If i didnt touch anything, just end the link
                {
                    if (module.debug)
                    {
                        UnifyDebugger.Log("OnTouchEnded=Clicked didnt catch anything");
                    }
                    //cut the link if we can "cut" it
                    if (!module.allowTurnOffDots)
                    {
                        module.EndLinking();
                    }
                    else
                    {
                        module.FinishLink();
                    }
                }
            }
            // Always runs, so no link stays open after a release, even when the ray hits nothing.
            module.EndLinking(); // just in case

    }

    /// <summary>
    /// Uses the main camera rather than the touch layer's camera; null when the ray hits no dot.
    /// </summary>
    public static DotBehaviour RayCastToDotBehaviour(TouchPoint TouchPoint)
    {
        DotBehaviour d = null;

        RaycastHit hit;
        // direct mode
        Ray ray = Camera.main.ScreenPointToRay((Vector3)TouchPoint.Position);
        if (Physics.Raycast(ray, out hit))
        {
            // Select the dot
            d = hit.collider.transform.GetComponent<DotBehaviour>();
        }

        return d;
    }
}
