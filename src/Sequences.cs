/*
 * Plays one DOTween sequence on a single target, looped four times as a yoyo.
 */
using UnityEngine;
using DG.Tweening;
    
public class Sequences : MonoBehaviour {
        
    public Transform target;

    void Start () {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(target.DOMoveY(2, 1));
        sequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));
        sequence.Append(target.DOScaleY(0.2f, 1));
        // Duration() is 2 at this point, so the relative X move of 4 spans both appended steps
        // from time 0.
        sequence.Insert(0, target.DOMoveX(4, sequence.Duration()).SetRelative());
        sequence.SetLoops(4, LoopType.Yoyo);
    }
}
