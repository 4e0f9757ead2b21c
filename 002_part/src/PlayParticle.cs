/*
 * Starts every particle system in listaPolen, in list order, when Play is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayParticle : MonoBehaviour {

    public List<ParticleSystem> listaPolen;

	public void Play () {

        foreach (ParticleSystem polen in listaPolen)
        {
            polen.Play();
        }
	}
}
