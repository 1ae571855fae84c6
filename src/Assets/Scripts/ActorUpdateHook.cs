/*
 * Drives an Actor's per-frame Update from Unity, and destroys its own GameObject once that actor
 * is marked destroyed.
 */
using System;
using UnityEngine;
using QualeVel;

namespace QualeVel
{
	public class ActorUpdateHook : MonoBehaviour
	{
		public Actor _Parent;
		public string ActorID = "?";
		
		public Actor Parent {
			
			get {
				return _Parent;
			}
			// Caches the blueprint name in ActorID so the error log can still name the actor; a
			// null value records a placeholder instead.
			set {

                if (value == null)
                {
                    ActorID = "NULL actor";
                }
                else 
                {
                    ActorID = value.Blueprint;
                }
				
				_Parent = value;
			}
		}
		
		public ActorUpdateHook ()
		{
		}
		
		void Update (){
			
			try
            {
                if (gameObject == null || Parent == null)
                {
                    return;
                }

				if (Parent != null && !Parent.bDestroyed)
				{
					Parent.Update();
				}
                else if (Parent.bDestroyed)
                {
                    Destroy(this.gameObject);
                }
			} catch (Exception e){
				Debug.LogError( e.ToString() + " caused an error on update hook for object " + ActorID);
			}			
		}
	}
}
