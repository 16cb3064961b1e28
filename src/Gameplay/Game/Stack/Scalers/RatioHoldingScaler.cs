/*
 * Scales an item uniformly by one random factor between a minimum and a maximum read from
 * ValueControllers at the stack's current index, keeping its proportions. Start must initialise
 * both controllers before Scale is used.
 */
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Scalers
{
    public class RatioHoldingScaler : ItemScaler
    {
        [Header("Settings")]
        [SerializeField]
        private ValueController minScaleController;
        [SerializeField]
        private ValueController maxScaleController;

        [Header("Dependencies")]
        [SerializeField]
        private StackController stackController;

        private void Start()
        {
            minScaleController.Init();
            maxScaleController.Init();
        }

        public override void Scale(Component item)
        {
            var minScale = minScaleController.GetValue(stackController.CurrentIndex);
            var maxScale = maxScaleController.GetValue(stackController.CurrentIndex);
            var scale = Random.Range(minScale, maxScale);
            // Vector3.one times the factor sets z as well, unlike FreeRatioScaler, which keeps z.
            item.transform.localScale = Vector3.one * scale;
        }
    }
}
