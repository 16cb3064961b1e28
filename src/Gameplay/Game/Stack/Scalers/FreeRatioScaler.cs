/*
 * Scales an item in x and y independently. Each axis gets a random value between a minimum and a
 * maximum read from ValueControllers at the stack's current index, and z is kept. Start must
 * initialise the controllers before Scale is used.
 */
using BravoVio.StackEyes.Extensions;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Game.Player;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Scalers
{
    public class FreeRatioScaler : ItemScaler
    {
        [Header("Settings")]
        [SerializeField]
        private ValueController minScaleXController;
        [SerializeField]
        private ValueController maxScaleXController;
        [SerializeField]
        private ValueController minScaleYController;
        [SerializeField]
        private ValueController maxScaleYController;

        [Header("Dependencies")]
        [SerializeField]
        private StackController stackController;

        private void Start()
        {
            minScaleXController.Init();
            maxScaleXController.Init();
            minScaleYController.Init();
            maxScaleYController.Init();
        }

        public override void Scale(Component item)
        {
            var minScaleX = minScaleXController.GetValue(stackController.CurrentIndex);
            var maxScaleX = maxScaleXController.GetValue(stackController.CurrentIndex);
            // Float Random.Range includes both ends. With a minimum of 0.8 and a maximum of 1.2 at
            // this index, scaleX lies in 0.8..1.2.
            var scaleX = Random.Range(minScaleX, maxScaleX);
            
            var minScaleY = minScaleYController.GetValue(stackController.CurrentIndex);
            var maxScaleY = maxScaleYController.GetValue(stackController.CurrentIndex);
            var scaleY = Random.Range(minScaleY, maxScaleY);
            
            // The item's existing z scale is carried over unchanged.
            item.transform.localScale = new Vector3(scaleX, scaleY, item.transform.localScale.z);
        }
    }
}
