/*
 * Starts two endless yoyo tweens that move cubeA and cubeB by (-2, 2, 0) over one second and back,
 * one through the DOMove shortcut, one through generic DOTween.To.
 */
using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;
    private void Start()
    {
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        cubeA.DOMove(new Vector3(-2, 2, 0), 1)
                 .SetRelative()
                 .SetLoops(-1, LoopType.Yoyo);

        DOTween.To(() => cubeB.position,
                   x => cubeB.position = x,
                   new Vector3(-2, 2, 0),
                   1)
                   .SetRelative()
                   .SetLoops(-1, LoopType.Yoyo);
    }

}
