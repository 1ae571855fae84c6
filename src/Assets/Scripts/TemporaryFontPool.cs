/*
 * Hands out small-font objects, reusing ones FontPoolTemporary has queued after expiry and
 * creating new ones only when the queue is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QualeVel;

namespace QualeVel
{
    public static class TemporaryFontPool
    {
        public static Queue<GameObject> SmallFontQueue = new Queue<GameObject>();
		
		public static GameObject GetSmallFont (float Lifespan){
			
			GameObject NewGameObject;
			
			if (SmallFontQueue.Count > 0) {
				
				NewGameObject = SmallFontQueue.Dequeue();
				
			} else {
				
				// New objects get FontPoolTemporary so they can return themselves here, and
				// survive scene loads so queued ones stay usable.
				NewGameObject = AssetManager.SmallFontInstance;
				
				NewGameObject.AddComponent<FontPoolTemporary>();
				
				UnityEngine.Object.DontDestroyOnLoad(NewGameObject);
				
			}
			
			// Reused or new, each object is reset: new lifespan, shown, fully opaque and
			// unparented.
			NewGameObject.GetComponent<FontPoolTemporary>().Life = Lifespan;
			NewGameObject.GetComponent<Renderer>().enabled = true;
			LeanTween.SetAlpha(NewGameObject, 1);
			
			NewGameObject.transform.parent = null;
			
			return NewGameObject;
		}
    }
}
