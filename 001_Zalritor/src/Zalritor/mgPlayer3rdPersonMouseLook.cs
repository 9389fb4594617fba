/*
 * Feeds mouse input to mgMouseLook for the local client's player entity and sets it up when the
 * player is inserted. On other entities the component destroys itself. Looking is skipped while
 * dead, paused or with the default cursor.
 */
using UnityEngine;

namespace Zalritor
{
    [RequireComponent(typeof(PlayerEntity))]
    public class mgPlayer3rdPersonMouseLook : MonoBehaviour
    {
        public mgMouseLook mouseLook = new mgMouseLook();

        PlayerEntity pentity;
        Camera cam;

        bool inited;
        void Awake()
        {
            pentity = GetComponent<PlayerEntity>();
            pentity.OnPlayerInserted.AddListener(init);
        }

        void init()
        {
            // Setup runs at most once, even if the event fires again.
            if (inited) return;
            inited = true;

            cam = Camera.main;
            if (!pentity.player.isClient)
            {
                Destroy(this);
                return;
            }
            mouseLook.Init(transform);
        }

        void Update()
        {
            if (pentity.isAlive) lookRot();
        }

        public void reset() { mouseLook.reset(); }

        void lookRot()
        {
            if (Game.s.cursorIsDefault || Game.s.pauseMenuVisible || !pentity.isAlive) return;
            mouseLook.LookRotation(transform, cam.transform);
        }

    }
}
