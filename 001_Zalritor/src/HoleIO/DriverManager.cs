/*
 * Once the scene has started, hands the Driver cars under carsContainer to every registered
 * waypoint in turn, cycling back to the first car when waypoints outnumber cars. It then
 * deactivates the container.
 */
using UnityEngine;

namespace HoleIO
{
	public class DriverManager : MonoBehaviour {
		public GameObject carsContainer;
		Driver[] cars;

		void Start () {
			Invoke ("spawnCars", 0);
		}

		void spawnCars() {
			cars = carsContainer.GetComponentsInChildren<Driver>();
			int curCar = 0;
			for (int i = 0; i < WaypointManager.waypoints.Count; i++) {
				Driver car = cars [curCar];
				car.transform.parent = carsContainer.transform.parent;
				car.gameObject.SetActive (true);
				car.teleportTo (WaypointManager.waypoints[i]);
				if (++curCar >= cars.Length) { curCar = 0; }
			}
			carsContainer.SetActive (false);
		}
	}

}
