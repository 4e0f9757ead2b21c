/*
 * One-shot timer component: SetTimer starts a coroutine that waits the given seconds, raises
 * TimerEvent with this component as sender, then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;
using System;

public class TimerFunctions : MonoBehaviour {
	private EventHandler<EventArgs> TimerEventHandler;
	public event EventHandler<EventArgs> TimerEvent {
		add {
			TimerEventHandler += value;
		}
		remove {
			TimerEventHandler -= value;
		}
	}
	
	public void SetTimer(float timeToWait) {
		StartCoroutine(TimerRoutine(timeToWait));
	}
	
	IEnumerator TimerRoutine(float timeToWait) {
		yield return new WaitForSeconds(timeToWait);
		if (TimerEventHandler != null) {
			TimerEventHandler(this, EventArgs.Empty);
		}
		Destroy(gameObject);
	}
	
}
