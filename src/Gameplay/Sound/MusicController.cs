/*
 * Starts the game music once through the HFramework gameplay API when the component starts.
 */
using HFramework.API;
using HFramework.Data;
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Sound
{
    public class MusicController : MonoBehaviour
    {
        [SerializeField] private AudioClip gameMusic;

        private void Start()
        {
            HApi.Gameplay.PlayMusic(gameMusic);
        }
    }
}
