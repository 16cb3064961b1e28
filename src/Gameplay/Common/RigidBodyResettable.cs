/*
 * Records a 2D rigidbody's body type, velocity, angular velocity and constraints in Awake. Reset
 * restores whichever of these are enabled.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Common
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class RigidBodyResettable : MonoBehaviour, IResettable
	{
		private Rigidbody2D rigidBody;

		private RigidbodyType2D startBodyType;
		private Vector2 startVelocity;
		private float startAngularVelocity;
		private RigidbodyConstraints2D startConstraints;

		[SerializeField] private bool resetBodyType = true;
		[SerializeField] private bool resetVelocity = true;
		[SerializeField] private bool resetAngularVelocity = true;
		[SerializeField] private bool resetConstraints = true;

		void Awake()
		{
			rigidBody = GetComponent<Rigidbody2D>();

			// The snapshot is taken once, so every Reset returns to the state at Awake.
			startBodyType = rigidBody.bodyType;
			startVelocity = rigidBody.velocity;
			startAngularVelocity = rigidBody.angularVelocity;
			startConstraints = rigidBody.constraints;
		}

		void Start()
		{
		}

		/// <summary>
		/// Each flag restores one property from the Awake snapshot, and properties whose flag is
		/// off keep their current value.
		/// </summary>
		public void Reset()
		{
			if (resetBodyType)
			{
				rigidBody.bodyType = startBodyType;
			}
			if (resetVelocity)
			{
				rigidBody.velocity = startVelocity;
			}
			if (resetAngularVelocity)
			{
				rigidBody.angularVelocity = startAngularVelocity;
			}
			if (resetConstraints)
			{
				rigidBody.constraints = startConstraints;
			}
		}
	}
}
