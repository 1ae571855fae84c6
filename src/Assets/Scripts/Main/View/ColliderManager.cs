/*
 * Passes Unity's mouse enter and exit messages for this object's collider on to two optional
 * callbacks, and does nothing when a callback is unset.
 */
using UnityEngine;
using QualeVel;
using System;

namespace QualeVel
{
	public class ColliderManager : MonoBehaviour {

		public Action MouseEnterEvent = null;
		public Action MouseExitEvent = null;

		public void OnMouseEnter () {

			if(MouseEnterEvent != null){

				MouseEnterEvent();
			}
		}
		
		public void OnMouseExit () {

			if(MouseExitEvent != null){
				
				MouseExitEvent();
			}
		}
	}
}
