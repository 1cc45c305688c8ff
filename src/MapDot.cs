/*
 * Lights a lobby map pin after a delay scaled by its Level, but only if the user has reached that
 * level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class MapDot : MonoBehaviour
{
    public int Level;
    
	// Use this for initialization
	void Start ()
	{
	    StartCoroutine(AnimateDelay());
	}

    IEnumerator AnimateDelay()
    {
        float timescale = 0.5f;
        // Above user level 5 the step is 5/LevelNum. At user level 20 each pin waits Level*0.25 s,
        // so the user's own pin lights at 5 s.
        if (UserManager.Instance.User.Level.LevelNum > 5)
        {
            timescale = 5.0f / UserManager.Instance.User.Level.LevelNum;
        }
        yield return new WaitForSeconds(Level * timescale);
        if (UserManager.Instance.User.Level.LevelNum >= Level)
        {
            GetComponent<tk2dSprite>().SetSprite("lobby_pin_light");
        }
        yield return null;
    }
}
