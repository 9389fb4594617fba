/*
 * Builds a HitInfo from a fixed position and velocity at start, logs it when it is assigned, and
 * logs it again every frame.
 */
using UnityEngine;

namespace Zalritor {

public class TestInfo : MonoBehaviour {
  HitInfo recentHitInfo;
  void Start() {
    assignRecentHitInfo(new Vector3(1, 1, 1), new Vector3(2, 2, 2));
  }

  public void assignRecentHitInfo(Vector3 pos, Vector3 vel) {
    recentHitInfo = new HitInfo(pos, vel);
    print("assignRecentHitInfo: recentHitInfo=" + recentHitInfo);
  }

  void Update() {
    print(recentHitInfo);
  }
}

}
