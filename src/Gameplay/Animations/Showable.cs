/*
 * Abstract base for objects that start hidden, implement Show themselves, and expose an OnShown
 * callback field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BravoVio.StackEyes.Gameplay.Animations
{
	public abstract class Showable : MonoBehaviour
    {
        public UnityAction OnShown;

        protected bool hidden = true;
        public bool Hidden => hidden;

        public abstract void Show();
    }
}
