/*
 * Builds a fixed pool of stars and keeps showing them again at random positions around a target.
 * InitStars creates one star per frame and then hands over to SpawnStars, which tries the star at
 * the current index every spawnInterval seconds. A star is used only if it is hidden, and only
 * once the target is above the minimum height plus the offset; the index advances only after a
 * successful spawn.
 */
using BravoVio.StackEyes.Common;
using BravoVio.StackEyes.Extensions;
using System.Collections;
using UnityEngine;
namespace BravoVio.StackEyes.Gameplay.Game.Level
{
    public class StarSpawner : MonoBehaviour
    {
        [SerializeField]
        private int numOfStars;
        [SerializeField]
        private float spawnInterval;
        [SerializeField]
        private FloatRange scale;
        [SerializeField]
        private FloatRange showDuration;
        [SerializeField]
        private Rect spawnArea;
        [SerializeField]
        private float minSpawnHeight;
        [SerializeField]
        private float spawnOffset;
        [SerializeField]
        private Object template;
        [SerializeField]
        private Transform target;

        private Star[] starsToSpawn;
        private int index;
        private void Start()
        {
            StartCoroutine(InitStars());
        }
        private IEnumerator InitStars()
        {
            starsToSpawn = new Star[numOfStars];
            // Stars are created one per frame, so with numOfStars at 5 the spawning loop starts
            // after six frames.
            yield return null;
            for (int i = 0; i < numOfStars; i++)
            {
                GameObject instance = Instantiate(template) as GameObject;
                Star star = instance.GetComponent<Star>();
                star.transform.parent = transform;
                starsToSpawn[i] = star;
                yield return null;
            }

            yield return SpawnStars();
        }
        private IEnumerator SpawnStars()
        {
            while (true)
            {
                // While this star is still shown, the loop waits on the same index instead of
                // skipping ahead to a free star.
                Star star = starsToSpawn[index];
                if (CanSpawnStar(star))
                {
                    float starPositionY = target.transform.position.y + Random.Range(spawnArea.yMin, spawnArea.yMax);
                    // A drawn height below minSpawnHeight is dropped without a retry, and the
                    // index stays where it is.
                    if (starPositionY > minSpawnHeight)
                    {
                        SpawnStar(star, starPositionY);
                    }
                }
                yield return new WaitForSeconds(spawnInterval);
            }
        }
        private bool CanSpawnStar(Star star)
        {
            return target.transform.position.y > minSpawnHeight + spawnOffset
                    && star.State == Star.StateEnum.Hidden;
        }
        private void SpawnStar(Star star, float starPositionY)
        {
            float starPositionX = target.transform.position.x + Random.Range(spawnArea.xMin, spawnArea.xMax);
            star.transform.position = star.transform.position.SetXY(starPositionX, starPositionY);
            float starScale = Random.Range(scale.Min, scale.Max);
            star.transform.localScale = star.transform.localScale.SetXY(starScale, starScale);
            star.Show(Random.Range(showDuration.Min, showDuration.Max));
            // The index wraps around; for example, with 5 stars it goes from 4 back to 0.
            index++;
            index %= starsToSpawn.Length;
        }
    }
}
