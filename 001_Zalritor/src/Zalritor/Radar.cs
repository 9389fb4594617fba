/*
 * Singleton radar that keeps one RadarIcon per other player, driven by Game's player added and
 * removed events. It also turns the compass to match the camera's yaw. Awake needs Game.s and
 * Camera.main to exist already. Each icon reads the public scale and limit fields on every physics
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
	public class Radar : MonoBehaviour
	{
		public static Radar s;

		[SerializeField] RadarIcon radarIconPrefab;
		[SerializeField] RectTransform compassRect;
		Transform camTF;

		public float positionScale = 0.1f;
		public float heightPosScale = 0.3f;

		public float maxHeight = 10;
		public float maxDist = 100;

		private Dictionary<Player, RadarIcon> icons = new Dictionary<Player, RadarIcon>();

		void Awake()
		{
			s = this;
			camTF = Camera.main.transform;
			Game.s.OnOtherPlayerAdded.AddListener( addIcon );
			Game.s.OnOtherPlayerRemoved.AddListener( removeIcon );
		}

		void addIcon( Player otherPlayer )
		{
			// A repeated add is logged and skipped, so a player never gets two icons.
			if(icons.ContainsKey( otherPlayer ))
			{
				print( "Already added: " + otherPlayer );
				return;
			}

			RadarIcon icon = Instantiate( radarIconPrefab );
			icon.transform.parent = this.transform;

			// Any team other than Blue gets the red colour.
			var clr = otherPlayer.teamNameEnum == TeamName.Blue
						? GameData.s.settings.colorTeamBlue
						: GameData.s.settings.colorTeamRed;
			
			icon.init( this, otherPlayer.tf, clr );
			icons.Add( otherPlayer, icon );
		}
		
		void removeIcon( Player otherPlayer )
		{
			if(!icons.ContainsKey( otherPlayer ))
			{
				print( "Already removed: " + otherPlayer );
				return;
			}

			print( "removeIcon: " + otherPlayer.nickname );
			RadarIcon icon = icons[otherPlayer];			
			icons.Remove( otherPlayer );
			Destroy( icon.gameObject );
		}

		void FixedUpdate()
		{
			// The yaw is negated so the compass turns against the camera. The X tilt is fixed at
			// 58 degrees.
			float rotY = - camTF.rotation.eulerAngles.y;
			compassRect.localRotation = Quaternion.Euler( new Vector3( 58, 0, rotY ) );
		}

		public void setVisible( bool b )
		{
			// Icons are children of this object, so they are hidden along with it.
			gameObject.SetActive( b );
		}
	}
}
