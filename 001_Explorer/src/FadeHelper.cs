/*
 * Fades a BaseImage's opacity and volume together to a target over a given number of seconds, one
 * step per frame, as a coroutine the caller starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Explorer;
using Explorer.Document.Content;

public class FadeHelper : MonoBehaviour {
	public BaseImage moviePlayer;
	
	public IEnumerator SlowFadeCoroutine(string name, float opacity, float time/* in seconds */) {
		float timestart = Time.time;
		
		float t = 0;
		
		float startO = moviePlayer.opacity;
		float endO = opacity; 
		
		do {
			// t goes from 0 to 1 as time passes; the loop ends on the frame t reaches 1, so the
			// last step sets the target exactly.
			t = Mathf.Clamp01((Time.time-timestart)/time);
			
			float currentO = Mathf.Lerp(startO, endO, t);
			
			// Volume follows the opacity curve, so it jumps to the starting opacity on the first
			// frame.
			moviePlayer.volume = currentO;
			moviePlayer.opacity = currentO;
			
			yield return 0;
		} while(t < 1);
	}
}
