/*
 * Picks one sprite at random from the serialized array when the object starts.
 */
using UnityEngine;

namespace BravoVio.StackEyes.Gameplay.Game {
  [RequireComponent(typeof(SpriteRenderer))]
  public class RandomSpriteInitializer : MonoBehaviour {

    [SerializeField]
    Sprite[] sprites;

    SpriteRenderer spriteRenderer;

    void Awake () {
      spriteRenderer = GetComponent<SpriteRenderer>();
    }
    
    void Start () {
      InitSprite();
    }

    void InitSprite() {
      // Scaling by Length minus 0.01 keeps the index below Length: 3 sprites with value 1 give
      // floor(2.99)=2.
      int index = Mathf.FloorToInt(Random.value * (sprites.Length - 0.01f));
      spriteRenderer.sprite = sprites[index];
    }
  }

}
