/*
 * Holds the player and camera references and adds each frame's delta time to GameTime.
 */
using UnityEngine;
using QualeVel;

public class GameController : MonoBehaviour
{
	public static GameController CurrentController;
	
	public QualeVel.Actor Player;

	public Camera MapCamera;
	public Camera UICamera;
	public double GameTime;

	
	void Update ()
	{
		GameTime += Time.deltaTime;
	}
}
