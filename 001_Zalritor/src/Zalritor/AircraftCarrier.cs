/*
 * Launches a client jet from the carrier and holds its heading while it stays on the runway. init
 * places the jet at the root's spawnPos child, and LateUpdate then keeps copying that rotation
 * onto the jet while isOnRunway is set. The trigger callbacks react only to the jet's
 * netSphereCol. Staying inside sets isOnRunway, and leaving clears it and also clears inited, so
 * the carrier does nothing until init is called again.
 */
using UnityEngine;

namespace Zalritor {

public class AircraftCarrier : MonoBehaviour
{
    public TeamName teamName;
    public AudioClip runwaySnd;

    private mgCar clientJet;
    private Rigidbody rb;
    private Rigidbody clientRB;
    private Transform clientTF;
    [System.NonSerialized] public Transform spawnPosTF;
    private bool inited = false;

    void Awake()
    {
        if (teamName == TeamName.Spectator) Debug.LogError("Aircraft Carrier requires a TeamName!");
        rb = transform.root.GetComponent<Rigidbody>();
        spawnPosTF = transform.root.Find("spawnPos");
    }
    public void init(mgCar jet)
    {
        print("Aircraft Carrier Launch Client!");
        clientJet = jet;
        clientRB = clientJet.rb;
        clientTF = clientJet.tf;
        clientTF.position = spawnPosTF.position;
        clientTF.rotation = spawnPosTF.rotation;
        Transform camTF = Game.s.cam.transform;
        // The camera starts 20 units back along the jet's forward and 10 units up in world space,
        // with the jet's rotation.
        camTF.position = clientTF.position - clientTF.forward * 20 + Vector3.up*10f;
        camTF.rotation = clientTF.rotation;
        inited = true;
        jet.carSound.playRunwaySnd(runwaySnd);
    }
    void LateUpdate()
    {
        if (!inited) {
            return;
        }
        if (clientJet.jetParams.isOnRunway) {
            clientTF.rotation = spawnPosTF.rotation;
        }
    }

    void OnTriggerStay(Collider col)
    {
        if (!inited) {
            return;
        }
        if (col != clientJet.netSphereCol) {
            return;
        }
        clientJet.jetParams.isOnRunway = true;
    }

    void OnTriggerExit(Collider col)
    {
        if (!inited) {
            return;
        }
        if (col != clientJet.netSphereCol) {
            return;
        }
        clientJet.jetParams.isOnRunway = false;
        inited = false;
    }
}

}
