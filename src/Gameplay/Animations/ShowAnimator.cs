/*
 * Fires the Animator trigger "OnShow" when Show is called; Show needs the Animator that Awake
 * caches, so it must not run before Awake.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Animations
{
	[RequireComponent(typeof(Animator))]
	public class ShowAnimator : MonoBehaviour
    {
	    protected Animator animator;

	    private void Awake()
	    {
		    animator = GetComponent<Animator>();
	    }

	    public void Show()
	    {
		    animator.SetTrigger("OnShow");
	    }
    }
}
