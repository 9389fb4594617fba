/*
 * Tracks which car's entry trigger the local player is standing in, shows the matching prompt, and
 * on 'E' enters or leaves that car. Start caches the local client and the centre text, and the
 * trigger callbacks do nothing until Start has run. clientEnterCar registers the player with
 * CarManager by car netID and player view id, then enables the car's camera and dashboard.
 * clientExitCar undoes this through the same entryCar, which the exit trigger leaves untouched
 * while the player is in a car.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class Driver : MonoBehaviour
	{
		[HideInInspector]
		public mgCar entryCar;

		Player client;
		bool inited;
		Text tInfoCenter;
		CarCam carCam;
		int playerViewID => client.netPlayer ? client.netPlayer.photonView.viewID : 0;	// read when used: the id changes on re-bind

		void Start()
		{
			inited = true;
			client = Game.s.client;
			tInfoCenter = CanvasGame.s.tInfoCenter;
		}
		void OnTriggerEnter( Collider col )
		{
			if(!inited || !client.isAlive) return;
			if(!client.isInCar && col.name=="EntrySphere")
			{
				this.entryCar = col.transform.parent.GetComponent<mgCar>();
				// entryCar stays set even for an occupied car, so Update checks hasPlayer again
				// before entering.
				if(entryCar.hasPlayer) return;

				if(entryCar.isBuilt)
					tInfoCenter.text = "Press 'E' to Enter Vehicle";
				else
					tInfoCenter.text = "Press 'B' to Build Vehicle";
			}
		}
		void OnTriggerExit( Collider col )
		{
			if(!inited || !client.isAlive) return;
			if(!client.isInCar && col.name=="EntrySphere")
			{
				tInfoCenter.text = "";
				this.entryCar = null;
			}
		}

		public void clientEnterCar()
		{
			print( "clientEnterCar" );
			tInfoCenter.text = "";

			// CarManager is called first; the camera and netcar steps that follow read
			// client.drivingCar.
			CarManager.s.insertPlayer( entryCar.netID, playerViewID );
			if(client.curEntity.gun)
				client.curEntity.gun.reset();

			carCam = entryCar.tf.GetComponent<CarCam>();
			carCam.enabled = true;
			carCam.init();
			carCam.startCam();
			client.drivingCar.netcar.enterCar( client.drivingCar );

			CanvasGame.s.carDash.SetActive( true );
			Game.s.setCursor( false );
			Game.s.cam.transform.parent = null;
		}

		public void clientExitCar( bool carIsExploding )
		{
			print( "clientExitCar  carIsExploding=" + carIsExploding );
			carCam.enabled = false;
			client.drivingCar.netcar.exitCar( client.drivingCar, carIsExploding );
			CarManager.s.exitPlayer( entryCar.netID, playerViewID, carIsExploding );
			CanvasGame.s.carDash.SetActive( false );
		}

		void Update()
		{
			// The E key is ignored while chat has focus or the pause menu is open.
			if(Input.anyKey && !Game.s.isChatFocused)
				if(!PauseMenuPanel.s.isVisible)
					if(Input.GetKeyDown( "e" ))
			{
				// E toggles the car. An occupied player leaves with carIsExploding false;
				// otherwise the player enters only when a built, unoccupied car is in range.
				if(client.isInCar)
				{
					clientExitCar( false );
				}
				//client is not in the car, and there is a car to enter
				else if(entryCar && !entryCar.hasPlayer)
				{
					if(entryCar.isBuilt)
					{
						clientEnterCar();
					}
				}
			}
		}
	}
}
