/*
 * Plays a staggered entrance for the child enemies. Start collects the TweenPosition of each
 * direct child that has one and rewinds it. StartAnimation then starts the tweens one by one,
 * waiting waitTime before each. The callback fires as the last tween starts.
 */
using UnityEngine;
using System.Collections;

public class UITournamentEnemyAnimation : MonoBehaviour
{
    private System.Action finishAction;
    public int currentIndex;
    public System.Collections.Generic.List<TweenPosition> enemy = new System.Collections.Generic.List<TweenPosition>();
    public float waitTime = 1.0f;

    void Start()
    {
        // The list is rebuilt from the children, so any entries assigned beforehand are dropped.
        enemy.Clear();
        for (int i = 0; i < this.gameObject.transform.childCount; i++)
        {
            if (this.gameObject.transform.GetChild(i).gameObject.GetComponent<TweenPosition>() !=null)
            {
                enemy.Add(this.gameObject.transform.GetChild(i).gameObject.GetComponent<TweenPosition>());
                enemy[enemy.Count-1].ResetToBeginning();
            }
        }
    }

    public void StartAnimation(System.Action OnFinishAction)
    {
        this.finishAction = OnFinishAction;
        // Restarting from index 0 replays the whole sequence on each call. The callback of the
        // last call replaces any earlier one.
        this.currentIndex = 0;
        StartCoroutine(AnimateEnemy());
    }

    /// <summary>
    /// Each step waits, plays one tween, and then starts a new coroutine for the next index.
    /// Example: with three enemies and waitTime 1, the tweens start at about 1, 2 and 3 seconds.
    /// The callback runs at the third start, without waiting for that tween to finish.
    /// </summary>
    private IEnumerator AnimateEnemy()
    {
        yield return new WaitForSeconds(waitTime);
        enemy[currentIndex].enabled = true;
        enemy[currentIndex].ResetToBeginning();
        enemy[currentIndex].Play();
        if (currentIndex < (enemy.Count - 1))
        {
            currentIndex++;
            StartCoroutine(AnimateEnemy());
        }
        else
        {
            finishAction();
        }
    }

    void Update()
    {

    }
}
