/*
 * Handles one keyboard key, and onPress must run before onRelease because it records the start
 * position and restarts the timer. A short press sends the first character of outputLetters[0] to
 * the container's onTrigger. Holding the key past one second opens the first
 * LetterSelectorBehaviour under the container's grandparent, found even while inactive, and fills
 * it with every output letter. Horizontal drags move its selection, and release sends the selected
 * letter and hides the selector.
 */
using UnityEngine;

public class KeyboardButtonBehaviour : MonoBehaviour {

    public string[] outputLetters;
    public CrosswordContainer CWContainer;

    public Sprite unpressedTex, pressedTex;


    float time;
    char c;
    bool selecting;
    Vector3 dragged = Vector3.zero;
    Vector3 startPos;
    bool pressed;

	public void onPress()
    {
		startPos = Input.mousePosition;
        pressed = true;
        time = 0f;
		GetComponent<UnityEngine.UI.Image>().sprite = pressedTex;
    }

    
    public void onRelease()
    {
        if (!selecting)
        {
            CWContainer.onTrigger(outputLetters[0].ToCharArray()[0]);
        }
        else
        {
            CWContainer.onTrigger(CWContainer.transform.parent.parent.GetComponentsInChildren<LetterSelectorBehaviour>(true)[0].getSelectedLetter());
            selecting = false;
            CWContainer.transform.parent.parent.GetComponentsInChildren<LetterSelectorBehaviour>(true)[0].gameObject.SetActive(false);
            time = 0f;
        }
		GetComponent<UnityEngine.UI.Image>().sprite = unpressedTex;
        pressed = false;
    }
    
    void Update()
    {
        if (pressed)
        {
            time += Time.deltaTime;
        }


        if ((!selecting) && (time > 1))
        {
            selecting = true;
            CWContainer.transform.parent.parent.GetComponentsInChildren<LetterSelectorBehaviour>(true)[0].gameObject.SetActive(true);
            CWContainer.transform.parent.parent.GetComponentsInChildren<LetterSelectorBehaviour>(true)[0].setStringArrayAsLetters(outputLetters);
        }
        if (selecting)
        {
            dragged = startPos - Input.mousePosition;
            if (Mathf.Abs(dragged.x) > 50f)
            {
                // dragged is start minus current, so moving right gives negative x and a positive
                // step: a 60-unit drag right gives -RoundToInt(-1.2) = 1. The start point is then
                // reset, so the next step is measured from here.
                CWContainer.transform.parent.parent.GetComponentsInChildren<LetterSelectorBehaviour>(true)[0].moveBy(-Mathf.RoundToInt(dragged.x / 50));
                startPos = Input.mousePosition;
                dragged = Vector3.zero;
            }
        }
    }

 }
