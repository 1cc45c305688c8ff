/*
 * Scrolls the object sideways at 200 units per second while Moving is set, leftward or rightward
 * per LeftDirection, jumping to the far edge past ±2000.
 */
using UnityEngine;

public class MovingBarrel : MonoBehaviour 
{
	public bool Moving = false;
	public bool LeftDirection = false;

	void Update () 
	{
		if (this.Moving)
		{
			Vector3 newPosition = this.transform.position;

			if (LeftDirection == true)
			{
				newPosition.x -= Time.deltaTime * 200;

				if (newPosition.x < -2000)
				{
					newPosition.x = 2000;
				}
			}
			else
			{
				newPosition.x += Time.deltaTime * 200;
				
				if (newPosition.x > 2000)
				{
					newPosition.x = -2000;
				}
			}

			this.transform.position = newPosition;
		}
	}
}
