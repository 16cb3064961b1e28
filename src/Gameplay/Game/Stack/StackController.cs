/*
 * Keeps the most recent non-extra stones newest first, capped at activeStonesLimit, together with
 * the current stack index that spawners and the height controller read. Stones arrive through
 * SpawnController.OnStoneCreated or a direct AddStone call. Each add increments the index, and a
 * stone pushed past the limit is handed to the freezer and dropped.
 */
using System.Collections.Generic;
using System.Linq;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Stack.Spawners;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game.Stack
{
    public class StackController : MonoBehaviour, IResettable
    {
        [Header("Settings")]
        [SerializeField] private int activeStonesLimit;

        [Header("Dependencies")]
        [SerializeField] private SpawnController spawnController;
        [SerializeField] private StoneFreezer stoneFreezer;
        
        private List<Stone> stones;

        private int currentIndex;
        
        public int StonesCount => stones.Count;
        
        public int CurrentIndex
        {
            get => currentIndex;
            set => currentIndex = value;
        }

        private void Awake()
        {
            stones = new List<Stone>();
        }
        
        private void Start()
        {
            // Starting at -1 makes the first added stone index 0.
            currentIndex = -1;
        }

        public void Reset()
        {
            currentIndex = -1;
            stones.Clear();
        }

        private void OnEnable()
        {
            spawnController.OnStoneCreated += ProcessStoneCreated;
        }

        private void OnDisable()
        {
            if (spawnController != null)
            {
                spawnController.OnStoneCreated -= ProcessStoneCreated;
            }
        }

        private void ProcessStoneCreated(Stone stone)
        {
            if (!stone.Extra)
            {
                AddStone(stone);
            }
        }

        /// <summary>
        /// Example with a limit of 3: a fourth stone goes to the front and the oldest is frozen and
        /// removed; CleanUp drops at most one stone per call.
        /// </summary>
        public void AddStone(Stone stone)
        {
            currentIndex++;
            
            stones.Insert(0, stone);
            
            CleanUp();
        }
        
        private void CleanUp()
        {
            if (stones.Count > activeStonesLimit)
            {
                var stone = stones.Last();
                stoneFreezer.Freeze(stone);
                
                stones.RemoveAt(stones.Count - 1);
            }
        }

        public Stone GetCurrentStone()
        {
            return GetStone(0);
        }

        public Stone GetPreviousStone()
        {
            return GetStone(1);
        }

        /// <summary>
        /// Index 0 is the newest stone; an index past the end returns null.
        /// </summary>
        public Stone GetStone(int index)
        {
            return stones.Count > index ? stones[index] : null;
        }
    }
}
