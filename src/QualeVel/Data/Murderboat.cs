/*
 * Animates a bone being flung away or spun out, fading and shrinking it over Life seconds, then
 * removes it. Awake picks a random launch velocity and spin rate. The first Update captures the
 * starting life and offsets the bone. Every frame then moves or rotates the bone by the chosen
 * Murderstyle until Life runs out, when the bone is released or destroyed.
 */
using UnityEngine;

namespace QualeVel
{
	public class Murderboat : MonoBehaviour
	{
		private Bone _B;

		/// <summary>
		/// Assigning a SpriterAnimationBone sets bSpriter, which Update later uses to fade
		/// ColorRemap alpha.
		/// </summary>
		public Bone B
		{
			get {
				return _B;
			}
			set {
				_B = value;
				if (_B is SpriterAnimationBone) {
					bSpriter = true;
				}
			}
		}

		public string Murderstyle="Typical";
		public float Life=1;
		public float InitialLife;
		public float Rotspeed=1;
		public Vector3 Direction, RotateVector;
		public bool bSpriter=false;

		public void Awake()
		{
			// Mostly upward launch velocity with a random sideways part, in world units per
			// second.
			Direction=new Vector3(Rules.Random(-590,590), Rules.Random(590,620), 0);
			Rotspeed=Rules.Random(1330, 1390);
		}

		public void Update()
		{
			// InitialLife doubles as a first-frame flag: while it is 0, the starting Life is
			// captured and the one-time offsets are applied.
			if (InitialLife == 0) {
				InitialLife = Life;
				B.BoneObject.transform.position += new Vector3 (0,24,0);
				foreach (Transform t in B.BoneObject.transform) {
					t.transform.localPosition += new Vector3 (0, -32, 0);
				}

				// Doorway spins in place, so its spin rate is divided by 2.5 here; the per-frame
				// spin further down also applies.
				if(Murderstyle=="Doorway")
				Rotspeed/=2.5f;
			}
			Life -= Time.deltaTime;
			if (Murderstyle == "Doorway") {
				// The extra spin grows as life drains, since 1-Life/InitialLife goes from 0 to 1.
				// With InitialLife 1 and Life 0.5, the rate is Rotspeed*0.5 and the scale is 0.5.
				B.BoneObject.transform.Rotate (new Vector3 (0, 0, 1), (Rotspeed*(1-Life/InitialLife)) * Time.deltaTime, Space.Self);
				if (InitialLife != 0)
					B.BoneObject.transform.localScale = new Vector3 (Life / InitialLife, Life / InitialLife, 1);
			} else {
				// Gravity of 1200 units per second squared is subtracted from the vertical
				// velocity before moving, giving a ballistic arc.
				Direction += new Vector3 (0, -1200 * Time.deltaTime, 0);
				B.BoneObject.transform.position += Direction * Time.deltaTime;
				// Scale drops by 1/InitialLife per second, so it loses one whole unit over the
				// lifetime.
				if (InitialLife != 0)
					B.BoneObject.transform.localScale -= new Vector3 (1 / InitialLife * Time.deltaTime, 1 / InitialLife * Time.deltaTime, 0);
			}
			if (Life <= 0) {
				// Rotation is reset before the bone is handed back.
				B.BoneObject.transform.rotation = Quaternion.identity;
				if (B is SpriterAnimationBone) {
					(B as SpriterAnimationBone).Release();
					Destroy(this);
				}
				else
					B.Destroy();
			}
			else
			{
				// Alpha follows remaining life, clamped to 0..1; with Life 0.25 of InitialLife 1,
				// alpha is 0.25.
				if (bSpriter && InitialLife != 0) {
					if (bSpriter) {
						Color orig_color = (B as SpriterAnimationBone).ColorRemap;
						(B as SpriterAnimationBone).ColorRemap=new Color(orig_color.r, orig_color.g, orig_color.b, Mathf.Clamp(Life/InitialLife, 0,1));
					}
				}
				B.BoneObject.transform.Rotate (new Vector3 (0, 0, Rotspeed) * Time.deltaTime, Space.Self);
				if(bSpriter)
				{
					(B as SpriterAnimationBone).UpdateColor();
				}
			}
		}
	}
}
