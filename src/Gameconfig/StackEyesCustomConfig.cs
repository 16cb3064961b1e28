/*
 * Editor-created config asset that holds gameplay tuning: a speed start block, fall toggles,
 * spawner settings for stones, obstacles and balls, stack-up rules, height bands for background
 * layers, and sky and space colour sets. It only stores values for other code to read.
 */
using System;
using HFramework.Config;
using UnityEngine;
using BravoVio.StackEyes.Scripts.Gameplay.Controllers.SpeedStart;
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Gameplay.Common.Math;
using BravoVio.StackEyes.Gameplay.Game;

namespace BravoVio.StackEyes.Gameconfig
{
	[CreateAssetMenu(menuName = "Dorrania/Config/StackEyesCustomConfig", fileName = "StackEyesCustomConfig.asset")]
	[Serializable]
	public class StackEyesCustomConfig : AbstractConfig
	{
		public SpeedStartData SpeedStart;
		public bool AllowStrongFall;
		public bool AllowSoftFall;

		public SpawnerData DefaultStones;
		public GroupSpawnerData Obstacles;
		public GroupSpawnerData SlowStones;
		public GroupSpawnerData SpikyStones;
		public GroupSpawnerData Balls;

		/// <summary>
		/// Because this is a ValueData, its from, to, duration and delay can feed
		/// ValueController.Init, which makes the value ramp with an index.
		/// </summary>
		public ValueData CurrencyProbability;

		public bool DisablePerfectStackUp;
		public bool DisableEasyStackUp;
		public int DisableEasyStackUpHeight;
		public int MaxPerfectMultiplier;
		public int MinSoftFallTutorial;
		public int MaxSoftFallTutorial;
		public float MinContinueStoneSpeed;

		public FloatRange ShroudsHeight;
		public FloatRange ShroudsSpawningInterval;
		[Tooltip("0 - no random, 1 -big randomness")]
		[Range(0, 1f)]
		public float ShroudsRandomnessLevel;

		public FloatRange NormalCloudsHeight;
		public FloatRange StratoCloudsHeight;
		public FloatRange PlanesHeight;
		public FloatRange SatelitesHeight;
		public FloatRange PlanetsHeight;

		public SkyColorData[] SkyColors;
		public SkyColorData[] SpaceColors;

		/// <summary>
		/// The inspector slider limits this to 0..1, and a new asset starts at 0.
		/// </summary>
		[Range(0, 1f)] public float meowWhenJumpFrequency = 0f;

	}
}
