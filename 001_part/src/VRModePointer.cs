/*
 * Drives a gaze pointer's reticle through an Animator. LoadTarget and ResetTarget set the
 * targetLocked parameter, and while the PointerLoading state plays, AdjustAnimationSpeed rescales
 * playback so the fill portion lasts loadingPeriod seconds. PauseTargetLoad freezes the animator
 * and ResumeTargetLoad restores the computed speed. TriggerObjectsTouch forwards a touch to the
 * 360 view component and records it in touched.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VRModePointer : MonoBehaviour {
	public  float  loadingPeriod            =   1.25f;    //Period in seconds.
	private readonly int    loadingFrameStart        =      3;    //Starting frame for the color change.
	private readonly int    pointerLoadinAnimationFrameCount = 18;   //Number of frames in the animation.
	private readonly int    pointerLoadinAnimationSampleRate = 12;

	public ThreeSixtyViewComponent  threeSixtyViewComponent;
    public Image                    aimBackgroundImage;
    public Image                    aimProgressImage;
    public Animator                 animator;
    public bool                     touched;

	private bool                    paused      =   false;

    public void UpdateRepeatTouch(bool repeat) {
        animator.SetBool("repeatTouch", repeat);
    }

	public void AdjustAnimationSpeed(){
		AnimatorStateInfo stateInfo  =  animator.GetCurrentAnimatorStateInfo( 0 );

		if( stateInfo.shortNameHash == Animator.StringToHash("PointerLoading") ) {
			// normalizedTime is a fraction of the clip, so it is scaled by the 18 frames; for
			// example, 0.5 gives frame 9.
			int currentFrame  =  Mathf.RoundToInt( stateInfo.normalizedTime * pointerLoadinAnimationFrameCount );
			// Only frames 3 to 18 are rescaled. Earlier frames, or values past 18 when
			// normalizedTime exceeds 1, play at speed 1.
			if( currentFrame >= loadingFrameStart  &&  currentFrame <= pointerLoadinAnimationFrameCount ) {
				// The fill spans 15 frames at 12 per second, 1.25 s. Dividing that by
				// loadingPeriod (floored at 0.05) gives the speed, so a loadingPeriod of 2.5
				// yields 0.5 and the default 1.25 yields 1.
				float normalLoadingPeriod  =  (pointerLoadinAnimationFrameCount - loadingFrameStart) / (float)pointerLoadinAnimationSampleRate;

				animator.speed             =  normalLoadingPeriod / Mathf.Max( loadingPeriod, 0.05f );
			}
			else
				animator.speed           =  1.0f;

		}
		else
			animator.speed               =  1.0f;
	}

	public void TriggerObjectsTouch(){
		if( threeSixtyViewComponent == null ) {
			UnifyDebugger.LogError("threeSixtyViewComponent not properly set.");
			return;
		}

		threeSixtyViewComponent.TriggerTouchOnAimedBaseObject();

		touched                =  true;
	}
		
	public void PauseTargetLoad(){
		if( animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == Animator.StringToHash("PointerLoading")  &&  !paused ) { 
			animator.speed     =  0.0f;
			paused             =  true;
		}
	}

	public void ResumeTargetLoad(){
		if( animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == Animator.StringToHash("PointerLoading")  &&  paused ) { 
			// Speed is recomputed from the current frame rather than saved at pause time.
			this.AdjustAnimationSpeed();
			paused             =  false;
		}
	}
	public void ResetTarget() {
		animator.SetTrigger("targetLost");
		animator.SetBool("targetLocked", false);
		// Speed is recomputed here so it does not stay at 0 after PauseTargetLoad.
		this.AdjustAnimationSpeed();
		touched                =  false;
	}

	public void LoadTarget() {
		animator.SetBool("targetLocked", true);
	}
}
