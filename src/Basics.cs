/*
 * Starts two endlessly yoyoing DOTween moves, one through the DOMove shortcut and one through the
 * generic getter/setter form.
 */
using UnityEngine;
using DG.Tweening;
    
public class Basics : MonoBehaviour {
        
    public Transform cubeA, cubeB;


    void Start () {
        // Setup
        DOTween.Init (recycleAllByDefault:false, useSafeMode:true).SetLogBehaviour(LogBehaviour.ErrorsOnly);
        // Animate stuff setting target and final value
        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
        // Same motion as cubeA: a relative offset of (-2, 2, 0) over 1 second, with -1 loops
        // meaning forever.
        DOTween.To(()=> cubeB.position, x=> cubeB.position = x, new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
    }
}
