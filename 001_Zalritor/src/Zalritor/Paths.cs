/*
 * Collects this object's child transforms, in hierarchy order, into a list of position and
 * rotation points, and registers itself as Paths.s and Game.s.paths in Awake. The race start,
 * finish and grid slots are placed at the first point. showPaths drops a cube at each point for
 * viewing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor {
    public struct Point {
        public Vector3 position;
        public Quaternion rotation;
        public Point(Vector3 pos, Quaternion rot) {
            position = pos;
            rotation = rot;
        }
    }

    public class Paths : MonoBehaviour {
        public static Paths s;
        public List<Point> points;
        void Awake() {
            s = this;
            Game.s.paths = this;
            points = new List<Point> ();
            foreach (Transform t in transform) addPoint(t.position, t.rotation);
        }
        public void showPaths() {
            foreach (Point point in points) {
                GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
                box.transform.position = point.position;
            }
        }

        public void addPoint(Vector3 pos, Quaternion rot) {
            points.Add(new Point(pos, rot));
        }
    }
}
