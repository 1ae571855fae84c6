/*
 * Keeps a pooled small-font object over its actor while that actor lives and, once Life runs out,
 * hides it and returns it to TemporaryFontPool.
 */
using UnityEngine;
using QualeVel;

namespace QualeVel
{
	public class FontPoolTemporary : MonoBehaviour
	{
		public Actor A;
		public float Life;
		
		public Vector3 Offset = new Vector3(0,0,0);
		
		public FontPoolTemporary ()
		{
		}
		
		void  Update (){
			
			if (A != null){
				if (A.Dead == false){
					gameObject.transform.position = A.WorldPosition + Offset;
				}
			}
			
			Life -= Time.deltaTime;
			
			// The renderer check makes the return happen once, not on every frame after expiry.
			if (Life <= 0 && GetComponent<Renderer>().enabled){
				A = null;
				GetComponent<Renderer>().enabled = false;
				TemporaryFontPool.SmallFontQueue.Enqueue(gameObject);
			}
		}
	}
}
