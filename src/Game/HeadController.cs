/*
 * Runs two endless coroutines from Start. Every 3 or 4 whole seconds one fires a random Animator
 * trigger eye1 to eye4. Every 3 to 6 whole seconds the other plays the tongue Animation unless it
 * is already playing. Random.Range with ints excludes its upper bound.
 */
using System.Collections;
using UnityEngine;

namespace Game
{
  public class HeadController : MonoBehaviour
  {
    [SerializeField]
    private Animation _TongueAnimation;
    [SerializeField]
    private Animation _EyeAnimations;
    [SerializeField]
    private Animator _EyeAnimator;

    private void Start()
    {
      StartCoroutine(OnShowTongue());
      StartCoroutine(OnMoveEyes());
    }

    private void MoveEyes()
    {
      _EyeAnimator.SetTrigger($"eye{Random.Range(1, 5)}");
    }

    private IEnumerator OnMoveEyes()
    {
      while (true)
      {
        yield return new WaitForSeconds(Random.Range(3, 5));
        MoveEyes();
      }
    }

    public void ShowTongue()
    {
      if (_TongueAnimation.isPlaying)
      {
        return;
      }
      _TongueAnimation.Play();
    }
    
    private IEnumerator OnShowTongue()
    {
      while (true)
      {
        yield return new WaitForSeconds(Random.Range(3, 7));
        ShowTongue();
      }
    }
  }
}
