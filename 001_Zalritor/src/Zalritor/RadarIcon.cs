/*
 * Places one radar icon from the followed player's position relative to the camera's heading.
 * Local x and negated local y set the icon's position. Local z sets the length of a stem, which is
 * flipped 180 degrees around Y when negative.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class RadarIcon : MonoBehaviour
	{
		[SerializeField] Sprite iconRed;
		[SerializeField] Sprite iconBlue;

		private Radar radar;
		private RectTransform rect;
		private Transform followTF;
		private Transform camTF;
		float size = 0.7f;

		private void Start()
		{
			camTF = Camera.main.transform;
			rect = GetComponent<RectTransform>();
			rect.localRotation = Quaternion.Euler( -90, 0, 0 );
			rect.localScale = Vector3.one * size;
			rect.localPosition = Vector3.zero;
			rect.sizeDelta = new Vector2( rect.sizeDelta.x, 0 );
		}

		public void init( Radar radar, Transform followTF, Color clr )
		{
			this.radar = radar;
			this.followTF = followTF;
			GetComponent<Image>().color = clr * 1.5f;
			// The sprite is picked by comparing the colour's red and blue channels.
			transform.GetChild( 0 ).GetComponent<Image>().sprite = clr.r>clr.b ? iconRed : iconBlue;
		}

		void FixedUpdate()
		{
			// Nothing happens until init has set a target.
			if(followTF == null) return;
			var rot = camTF.rotation;
			// The camera is turned briefly to face camTF.forward with newY(0) applied, so the
			// point is measured in that frame. Its rotation is restored right after.
			camTF.LookAt( camTF.position + camTF.forward.newY( 0 ) );

			var pos = camTF.InverseTransformPoint( followTF.position );

			camTF.rotation = rot;

			// Square-root compression keeps the direction. A distance of 100 becomes 10 and 400
			// becomes 20.
			pos = pos.normalized * Mathf.Sqrt( pos.magnitude );

			if(pos.magnitude > radar.maxDist)
				pos = pos.normalized * radar.maxDist;

			float x = pos.x * radar.positionScale;
			float y = -pos.y * radar.positionScale;
			float h = pos.z * radar.heightPosScale;

			// The height is clamped with its sign kept. For example, z of 50 with scale 0.3 gives
			// 15, which is clamped to 10.
			if(Mathf.Abs( h ) > radar.maxHeight)
				h = radar.maxHeight * Mathf.Sign( h );

			rect.localPosition = new Vector3( x, y, 0 );
			// The stem length is always non-negative; the sign is shown by the Y flip below.
			rect.sizeDelta = new Vector2( rect.sizeDelta.x, Mathf.Abs( h ) );

			if(h < 0)
			{
				rect.localEulerAngles = rect.localEulerAngles.newY( 180 );
			}
			else
			{
				rect.localEulerAngles = rect.localEulerAngles.newY( 0 );
			}
		}
	}
}
