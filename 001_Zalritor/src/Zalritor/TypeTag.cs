/*
 * Attaches a PentityType value to a GameObject for other code to read.
 */
using UnityEngine;

namespace Zalritor {

	public class TypeTag : MonoBehaviour {
		public PentityType type;
	}
}
