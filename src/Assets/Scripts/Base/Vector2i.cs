using UnityEngine;


///<summary>Class representing an integer 2d vector.</summary>
public class Vector2i
{
	public int x, y;
	/// <summary>
	/// A class, so assignment shares one mutable instance.
	/// </summary>
	public Vector2i(int _x, int _y)
	{
		x = _x;
		y = _y;
	}
	
	

}
