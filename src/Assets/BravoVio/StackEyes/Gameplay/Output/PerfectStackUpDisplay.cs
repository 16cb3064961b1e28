/*
 * Shows a star beside the top stone each time the score multiplier is updated to a value above 1.
 * Each such update creates an object from the container at the next index. It picks the current
 * stone, or the previous stone if the current one has not stacked up. It then tells the new
 * object's PerfectStar component where to appear and which multiplier to show.
 */
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Controllers;
using BravoVio.StackEyes.Gameplay.Game.Stack;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using UnityEngine;

namespace Assets.BravoVio.StackEyes.Gameplay.Output
{
    public class PerfectStackUpDisplay : MonoBehaviour
    {
        [Header(@"Dependencies")]
        [SerializeField] private ScoreController scoreController;

        [SerializeField] private StackController stackController;

        [SerializeField] private ObjectContainer container;

        private int index;

        private void Start()
        {
            // Starts at -1 so the first increment gives index 0.
            index = -1;
        }

        private void OnEnable()
        {
            scoreController.OnMultiplierUpdated += ProcessMultiplierUpdated;
        }

        private void OnDisable()
        {
            if (scoreController != null)
            {
                scoreController.OnMultiplierUpdated -= ProcessMultiplierUpdated;
            }
        }

        private void ProcessMultiplierUpdated()
        {
            if (scoreController.Multiplier > 1)
            {
                index++;

                var star = container.Create(index);

                var currentStone = stackController.GetCurrentStone();
                // A current stone that has not stacked up yet is not a valid anchor, so the star
                // attaches to the stone below it.
                if (!currentStone.StackedUp)
                {
                    currentStone = stackController.GetPreviousStone();
                }

                var width = BoxColliderUtils.GetWidth(currentStone);
                var perfectStar = star.GetComponent<PerfectStar>();
                // Places the star on the stone's right edge, half its width to the right of its
                // centre.
                perfectStar.Show(currentStone.transform.position + (Vector3.right * width * .5f), scoreController.Multiplier);
            }
        }
    }
}
