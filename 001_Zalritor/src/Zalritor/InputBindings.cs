/*
 * The game's input actions (the wrapper the Input System generates from the project's .inputactions
 * asset): one "Gameplay" map with Move and Aim (Vector2), ThrottleForward and ThrottleReverse (axis),
 * and the Jump, Turbo and Shoot buttons. Enabling or disabling the map does so for all its actions.
 */
using UnityEngine.InputSystem;

namespace Zalritor
{
    public class InputBindings
    {
        public GameplayActions Gameplay { get; } = new GameplayActions();

        public class GameplayActions
        {
            public readonly InputAction Move = new InputAction("Move"), Aim = new InputAction("Aim");
            public readonly InputAction ThrottleForward = new InputAction("ThrottleForward"), ThrottleReverse = new InputAction("ThrottleReverse");
            public readonly InputAction Jump = new InputAction("Jump"), Turbo = new InputAction("Turbo"), Shoot = new InputAction("Shoot");

            InputAction[] all => new[] { Move, Aim, ThrottleForward, ThrottleReverse, Jump, Turbo, Shoot };

            public void Enable() { foreach (var a in all) a.Enable(); }
            public void Disable() { foreach (var a in all) a.Disable(); }
        }
    }
}
