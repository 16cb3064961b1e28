/*
 * Places collectible currency pickups on newly created stones, drops them when the player dies,
 * and credits soft currency when one is collected. Start builds the per-index spawn probability
 * from config and reads the player's collider width. OnEnable subscribes to stone creation, player
 * state changes and the collected event of every pooled pickup. Reset must run before the first
 * spawn. It sets the slot counter to -1 and deactivates every pooled pickup, so the first spawn
 * then uses slot 0. Pickups are taken from the container in increasing slot order, one per spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HFramework.API;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay;
using BravoVio.StackEyes.Gameplay.Common;
using BravoVio.StackEyes.Gameplay.Common.Utils;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Common.Math;
using ValueController = BravoVio.StackEyes.Gameplay.Common.Math.ValueController;

namespace BravoVio.StackEyes.Gameplay.Game.Stack.Spawners
{
    public class CurrencyManager : MonoBehaviour, IResettable
    {
        [Header("Settings")]
        [SerializeField]
        private float offsetHeight;
        [SerializeField]
        private RangeController positionRatioController;

        [Header("Dependencies")]
        [SerializeField]
        private ObjectContainer container;
        [SerializeField]
        private StackController stackController;
        [SerializeField]
        private SpawnController spawnController;
        [SerializeField]
        private PlayerController playerController;

        public UnityEngine.Events.UnityAction<Transform> OnCurrencyCollected;

        /// <summary>
        /// Slot index of the last spawned pickup. Spawn increments it before use.
        /// </summary>
        private int current;
        private float playerWidth;

        private ValueController spawnProbability;

        private void Start()
        {
            var customConfig = HApi.Utils.GetConfig<StackEyesCustomConfig>();
            spawnProbability = new ValueController();
            spawnProbability.Init(customConfig.CurrencyProbability);

            positionRatioController.Init();

            playerWidth = BoxColliderUtils.GetWidth(playerController);
        }

        public void Reset()
        {
            current = -1;
            ResetCurrencies();
        }

        /// <summary>
        /// Calls Create for every slot and hides the result, so each pooled pickup exists and
        /// starts inactive.
        /// </summary>
        private void ResetCurrencies()
        {
            for (int i = 0; i < container.GetSize(); i++)
            {
                GameObject currency = container.Create(i);
                currency.SetActive(false);
            }
        }

        private void OnEnable()
        {
            spawnController.OnStoneCreated += ProcessStoneCreated;
            playerController.OnStateChanged += ProcessPlayerStateChanged;            

            // Every pooled object is expected to carry a CurrencyController. The same loop in
            // OnDisable removes these handlers.
            for (int i = 0; i < container.GetSize(); i++)
            {
                GameObject currency = container.Get(i);
                CurrencyController currencyController = currency.GetComponent<CurrencyController>();
                currencyController.OnCollected += ProcessCurrencyCollected;
            }
        }

        private void OnDisable()
        {
            // Unity's overloaded null check returns true for destroyed objects, so these guards
            // keep teardown from dereferencing dependencies that were already destroyed.
            if (spawnController != null)
                spawnController.OnStoneCreated -= ProcessStoneCreated;

            if (playerController != null)
                playerController.OnStateChanged -= ProcessPlayerStateChanged;

            if (container != null)
            {
                for (int i = 0; i < container.GetSize(); i++)
                {
                    GameObject currency = container.Get(i);
                    CurrencyController currencyController = currency.GetComponent<CurrencyController>();
                    currencyController.OnCollected -= ProcessCurrencyCollected;
                }
            }
        }

        private void ProcessStoneCreated(Stone stone)
        {
            // Extra stones never get currency. With a probability of 0.3 at the current stack
            // index, about 30% of the other stones get a pickup.
            float probability = UnityEngine.Random.value;
            
            if (!stone.Extra && probability < spawnProbability.GetValue(stackController.CurrentIndex))
                Spawn(stone);
        }

        private void Spawn(Stone stone)
        {
            current++;

            GameObject currency = container.Create(current);
            CurrencyController currencyController = currency.GetComponent<CurrencyController>();

            Vector2 stoneSize = BoxColliderUtils.GetSize(stone);
            // The horizontal offset is half the narrower of the stone and the player, scaled by an
            // index-based ratio. For example, a stone 4 wide, a player 2 wide and a ratio of 0.5
            // give 2 × 0.5 × 0.5 = 0.5.
            float currencyPositionX = Mathf.Min(stoneSize.x, playerWidth) * 0.5f * positionRatioController.GetValue(stackController.CurrentIndex);
            // The pickup sits on top of the stone: half its height, plus offsetHeight.
            float currencyPositionY = stoneSize.y * 0.5f + offsetHeight;

            // For a stone moving right, the offset becomes negative. A ratio of 0.5 that gave 0.5
            // becomes -0.5.
            if (stone.Velocity.x > 0)
                currencyPositionX *= -1;

            currencyController.Init(stone, new Vector2(currencyPositionX, currencyPositionY));
            currency.SetActive(true);
            currencyController.Activate();
        }

        private void ProcessPlayerStateChanged(PlayerController.StateEnum state)
        {
            // On death, only pickups that are currently active are dropped. Inactive pool slots
            // are skipped.
            if (state == PlayerController.StateEnum.Dead)
            {
                for(int i = 0; i < container.GetSize(); i++)
                {
                    GameObject currency = container.Get(i);
                    if (currency.activeSelf)
                    {
                        CurrencyController currencyController = currency.GetComponent<CurrencyController>();
                        currencyController.Drop();
                    }
                }
            }
        }

        private void ProcessCurrencyCollected(Transform currency)
        {
            // Each pickup is worth one unit of soft currency. Listeners then receive the pickup's
            // Transform.
            HApi.Economy.AddSoftCurrency(1);
            OnCurrencyCollected.Invoke(currency);
        }
    }
}
