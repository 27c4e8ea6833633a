/*
 * Builds a sequence in which the target rises and rotates together, then flattens, with a relative
 * X move under both; it plays four yoyo loops.
 */
using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour
{
    public Transform target;

    // Use this for initialization
    void Start()
    {
        var sequence = DOTween.Sequence();
        
        sequence.Append(target.DOMoveY(2, 1));
        sequence.Join(target.DORotate(new Vector3(0, 135, 0), 1, RotateMode.Fast));
        sequence.Append(target.DOScaleY(0.2f, 1));

        // Duration() is 2 seconds here, so the X move spans both steps.
        sequence.Insert(0, target.DOMoveX(4, sequence.Duration()).SetRelative(true));

        sequence.SetLoops(4, LoopType.Yoyo);
    }
}
