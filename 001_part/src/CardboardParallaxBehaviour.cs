/*
 * Scrolls a renderer's texture offset and rotates its transform to give a parallax effect driven
 * by head angles plus touch angles. Head angles arrive through a callback registered in Start and
 * are stored in static fields, as are the touch angles, so every instance reads the same values.
 * Each Update adds constant rotation and texture scrolling, which can ping-pong, and then turns
 * the per-frame change of the X and Y angles into a texture offset. A static list of live
 * instances lets ResetParallaxes tween each one back to its start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardboardParallaxBehaviour : MonoBehaviour {
	public Vector2 cardboardHeadMovimentAmount;
	
	public Vector2 automaticMovimentSpeed;

	public Vector3 automaticAngleMovimentSpeed;
	
	private float lastFrameAngleX;
	private float lastFrameAngleY;
	private float lastFrameAngleZ;

	public bool automaticPingPong = false;
	public float pingPongTime;
	float pingPongTimeAcc = 0;
	/// <summary>
	/// This starts false, so the first ping-pong half scrolls in the negative direction.
	/// </summary>
	bool pingPongSign;

	
	public static Vector3 cardboardHeadAngles;
	public static Quaternion cardboardQuaternion;
	private bool trackingHead = true;

	Vector3 originalRot;
		
		
		PICardboard cb;
		
		public static Vector3 touchAngles = Vector3.zero;
		
		// Use this for initialization
		private void Start () 
		{
				if (parallaxes == null)
				{				
						parallaxes = new List<CardboardParallaxBehaviour>();
				}
				// Instances remove themselves from this list in OnDestroy, so ResetParallaxes
				// only reaches live objects.
				parallaxes.Add(this);
			
			
			cb = PlatformManagerFactory.GetCardboard();
			// The static head angles change only when this callback is invoked, and every instance
			// registers its own.
			cb.SetParameters(SetCardboardValues);
			
			// Captured so that ResetParallax can rotate back to it.
			originalRot = transform.localEulerAngles;
				
		}

		private void OnDestroy()
		{
				if (parallaxes != null)
				{
						parallaxes.Remove(this);
				}
		}

		// Update is called once per frame
		private void Update() 
		{
			//the head movements

			float angleX = (cardboardHeadAngles.x + touchAngles.x)%360f;
			float angleY = (cardboardHeadAngles.y + touchAngles.y)%360f;
			float angleZ = (cardboardHeadAngles.z + touchAngles.z)%360f;
			// While tracking is off, the previous-frame angles still follow the input, so turning
			// tracking back on produces no jump in the computed speed. Automatic motion is skipped
			// as well.
			if(!trackingHead){
					lastFrameAngleX = angleX;
					lastFrameAngleY = angleY;
					lastFrameAngleZ = angleZ;
				return;
			}
			// Calculates the automatic movement

			gameObject.transform.localEulerAngles += automaticAngleMovimentSpeed *Time.deltaTime;

			if(!automaticPingPong){
				GetComponent<Renderer>().material.mainTextureOffset += automaticMovimentSpeed*Time.deltaTime;
			}else{
				if(pingPongSign) GetComponent<Renderer>().material.mainTextureOffset +=  automaticMovimentSpeed*Time.deltaTime;
				else GetComponent<Renderer>().material.mainTextureOffset -= automaticMovimentSpeed*Time.deltaTime;

				// The direction flips once more than pingPongTime seconds have passed since the
				// last flip.
				if(Time.time-pingPongTimeAcc > pingPongTime){
						pingPongTimeAcc = Time.time;
						 pingPongSign = !pingPongSign;
				}
			}
			 			
			// Each angle becomes an unsigned angle in [0, 180] from the +X axis, and below it gets
			// a minus sign when above 180, which gives a signed angle. For example, 350 becomes 10
			// and then -10.
			float cosBeta = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(angleX * Mathf.Deg2Rad), Mathf.Sin(angleX * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			float cosBeta2 = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(angleY * Mathf.Deg2Rad), Mathf.Sin(angleY * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			float cosBeta3 = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(angleZ * Mathf.Deg2Rad), Mathf.Sin(angleZ * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			
			float valCos = 1f;
			float valCos2 = 1f;
			float valCos3 = 1f;
			if(angleX>180f){
				valCos = -1f;
			}
			if(angleY>180f){
				valCos2 = -1f;
			}
			if(angleZ>180f){
				valCos3 = -1f;
			}

			float beta = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(lastFrameAngleX * Mathf.Deg2Rad), Mathf.Sin(lastFrameAngleX * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			float beta2 = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(lastFrameAngleY * Mathf.Deg2Rad), Mathf.Sin(lastFrameAngleY * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			float beta3 = GetAngleBetweenTwoVectors(new Vector2(1,0), new Vector2(Mathf.Cos(lastFrameAngleZ * Mathf.Deg2Rad), Mathf.Sin(lastFrameAngleZ * Mathf.Deg2Rad))) * Mathf.Rad2Deg;
			
			float val = 1f;
			float val2 = 1f;
			float val3 = 1f;
			if(lastFrameAngleX>180f){
				val = -1f;
			}
			if(lastFrameAngleY>180f){
				val2 = -1f;
			}
			if(lastFrameAngleZ>180f){
				val3 = -1f;
			}
			// Signed degree change divided by frame time; e.g. 10 to 12 degrees over 0.02 s gives
			// 100 degrees per second. A frame of zero time (time scale 0) applies nothing.
			float speedX = (valCos*cosBeta - val*beta)/Time.deltaTime;
			float speedY = (valCos2*cosBeta2- val2*beta2)/Time.deltaTime;
			float speedZ = (valCos3*cosBeta3- val3*beta3)/Time.deltaTime;

			// This applies only when the current and previous X angles lie on the same side of
			// 180. A crossing such as 179 to 181 would read as -179 minus 179, so it is skipped.
			if(valCos == val && Time.deltaTime > 0f){

			GetComponent<Renderer>().material.mainTextureOffset += new Vector2(speedX *cardboardHeadMovimentAmount.x,speedY * cardboardHeadMovimentAmount.y);
			}
			
			lastFrameAngleX = angleX;
			lastFrameAngleY = angleY;
			lastFrameAngleZ = angleZ;
			
		}
		
		public void EnableHeadTracking(){
			trackingHead = true;
		}
		public void DisableHeadTracking(){
			trackingHead = false;
		}
		
		public void SetCardboardValues(Vector3 headAnglesValues, Quaternion headQuat) {
			cardboardHeadAngles = headAnglesValues;
			
			cardboardQuaternion = headQuat;
		}
		
		public static void SetTouchAngles(Vector3 NewTouchAngles) {
			touchAngles = NewTouchAngles;
		}
		
		private static List<CardboardParallaxBehaviour> parallaxes;
		public static void ResetParallaxes() {
				if (parallaxes != null && parallaxes.Count > 0)
				{
						foreach (CardboardParallaxBehaviour parallax in parallaxes)
						{
								parallax.ResetParallax();
						}

				}
				
		}
		
		public void ResetParallax(){
				// The rotation returns to the captured start over one second. Meanwhile the offset
				// is tweened to the whole numbers at or below it, for example (2.7, -0.3) to (2,
				// -1), with iTween calling UpdateOffset by name on each step.
				iTween.RotateTo(gameObject, originalRot,1f);
				Hashtable hash = new Hashtable();
				hash.Add("name", "ParallaxReset");
				hash.Add("from", GetComponent<Renderer>().material.mainTextureOffset);
				hash.Add("to", new Vector2(Mathf.Floor(GetComponent<Renderer>().material.mainTextureOffset.x), Mathf.Floor(GetComponent<Renderer>().material.mainTextureOffset.y)));
				hash.Add("time", 1f);
				hash.Add("easetype", iTween.EaseType.easeInOutQuad);
				hash.Add("onupdate", "UpdateOffset");
				hash.Add("onupdatetarget", this.gameObject);

				iTween.ValueTo(gameObject,hash);
		}
		
		public void UpdateOffset(Vector2 newValue){
			GetComponent<Renderer>().material.mainTextureOffset = newValue;
		}
		
		
		
		private float GetAngleBetweenTwoVectors(Vector2 v0, Vector2 v1)
		{
			float cosBeta = Vector2.Dot(v0, v1) / (v0.magnitude * v1.magnitude);
			float beta = Mathf.Acos(cosBeta);
			
			// A NaN from Acos, which occurs when the ratio rounds just outside [-1, 1] or a vector
			// has zero length, is returned as 0.
			if (float.IsNaN(beta))
			{
				beta = 0f;
			}
			
			return beta;
		}
}
