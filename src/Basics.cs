/*
 * Starts two endless yoyo tweens, each moving a cube relatively by (-2, 2, 0) over one second.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    // 起動時の処理
    //=============================================
    void Start()
    {
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        // Cube Aを(-2, 2, 0)だけ1秒間かけて相対移動
        cubeA.DOMove(new Vector3(-2, 2, 0), 1.0f)
              .SetRelative(true)
              .SetLoops(-1, LoopType.Yoyo);

        // Same motion as cube A, built with DOTween.To so the position is read and written through
        // the two lambdas.
        DOTween.To(() => cubeB.position, (x) => cubeB.position = x, new Vector3(-2, 2, 0), 1.0f)
            .SetRelative(true)
            .SetLoops(-1, LoopType.Yoyo);
    }
}
