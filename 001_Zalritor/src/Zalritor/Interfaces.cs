/*
 * Small contracts between components. ISpriteHolder: a sprite looked up by name (the dropdown fillers).
 * IShooter: the weapon script that fires (Shoot() reports whether a shot left). IHitable: an object
 * that reacts when a bullet strikes it.
 */
using UnityEngine;

namespace Zalritor
{
    public interface ISpriteHolder
    {
        Sprite GetSprite(string spriteName);
    }

    public interface IShooter
    {
        bool CanShoot();
        bool Shoot();
    }

    public interface IHitable
    {
        void Hit();
    }
}
