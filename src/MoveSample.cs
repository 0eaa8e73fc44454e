/*
 * Starts an iTween move of 2 units along x. It ping-pongs endlessly with expo easing after a 0.1
 * second delay.
 */
using UnityEngine;

public class MoveSample : MonoBehaviour
{
	void Start()
	{
		iTween.MoveBy(gameObject, iTween.Hash("x", 2, "easeType", "easeInOutExpo", "loopType", "pingPong", "delay", .1f));
	}
}
