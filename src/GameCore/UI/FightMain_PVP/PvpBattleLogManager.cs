/*
 * Queues battle log entries and turns them, one entry per frame, into animations for
 * PvpBattleAnimationManager once it reports ready. Rage, punch, protect and block entries only set
 * flags on a pending animation object. That object also collects messages across frames until an
 * ordinary move fills in its stats and is played. The last evade entry is taken ahead of the
 * queue, and on an enemy switch the entries before the switch are skipped. Helper methods sum the
 * positive damage still queued per target and detect a pending win or loss.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameCore.UI.FightMain_PVP
{
    public class PvpBattleLogManager : MonoBehaviour
    {
        /// <summary>
        /// Rage, Punch, Protect and Block become flags on the next animation instead of being
        /// played alone; the other values map one-to-one to an animation type in Update.
        /// </summary>
        public enum ActionType
        {
            Attack,
            Kill,
            NewEnemy,
            Switch,
            Dodge,
            Rage,
            Punch,
            Protect,
            Block,
            Win,
            Lose,
            Evade,
            Message,
            Healing,
        }

        /// <summary>
        /// One queued battle event; attackType defaults to a player kick, and targetInfo is copied
        /// into the animation only when it is set.
        /// </summary>
        public class LogElement
        {
            public string player_name;
            public string target_name;
            public string aim_name;
            public ActionType aType;
            public PvpBattleAnimationManager.AnimationAttackType attackType = PvpBattleAnimationManager.AnimationAttackType.Player_kick_Enemy;
            public int damage;
            public int health;
            public string message;
            public int messageType;
            public string bigMessage;
            public FightPVPcomponent.TargetClass targetInfo;
        }

        /// <summary>
        /// These are static, so every instance shares them; this class only advances Vnum_get, once
        /// per entry skipped on an enemy switch, and OnDisable zeroes both.
        /// </summary>
        public static int Vnum_add = 0,
                          Vnum_get = 0;

        public PvpBattleAnimationManager animationManager;
        public List<LogElement> listLogs = new List<LogElement>();

        /// <summary>
        /// This object survives across frames, so flag-only entries and messages pile up on it
        /// until an ordinary move plays it.
        /// </summary>
        private PvpBattleAnimationManager.AnimationLog newAnimation;

        void Update()
        {
            if (listLogs.Count > 0 && animationManager.isReady)
            {
                if (newAnimation == null)
                {
                    newAnimation = new PvpBattleAnimationManager.AnimationLog();
                }

                int i = 0;
                // Picks the last Evade entry, or the head if there is none; for [Attack, Evade,
                // Attack, Evade], i is 3.
                for (int j = 0; j < listLogs.Count; j++)
                {
                    if (listLogs[j].aType == ActionType.Evade) i = j;
                }

                if (listLogs[i].aType == ActionType.Rage ||
                    listLogs[i].aType == ActionType.Punch ||
                    listLogs[i].aType == ActionType.Protect ||
                    listLogs[i].aType == ActionType.Block ||
                    listLogs[i].aType == ActionType.Healing ||
                    listLogs[i].aType == ActionType.Attack)
                {
                    newAnimation.UpdateAimName(listLogs[i].aim_name);
                }

                //проверка смены противника
                if (i == 0 && listLogs.Count > 1)
                {
                    // Finds the last Switch after the head; for [Attack, Attack, Switch, Attack],
                    // enemy_index is 2, both attacks are dropped and the Switch becomes the head.
                    int enemy_index = -1;
                    for (int j = 1; j < listLogs.Count; j++)
                    {
                        if (listLogs[j].aType == ActionType.Switch)
                        {
                            enemy_index = j;
                        }
                    }

                    if (enemy_index > 0)
                    {
                        for (int j = 0; j < enemy_index; j++)
                        {
                            // A Kill at the head stops the skipping so the kill is still shown;
                            // with [Attack, Kill, Switch], only the first Attack is removed.
                            if (listLogs[0].aType == ActionType.Kill) break;

                            listLogs.RemoveAt(0);
                            Vnum_get++;
                        }
                    }

                    if (enemy_index > 0) Debug.Log("СМЕНА ПРОТИВНИКА: пропущено " + enemy_index + " анимаций");
                }

                // A kick on an enemy whose health is already 1 or less is not animated: the head
                // entry is dropped and the frame ends with the pending animation unchanged.
                if (listLogs[i].damage > 0)
                {
                    switch (listLogs[i].attackType)
                    {
                        case PvpBattleAnimationManager.AnimationAttackType.Other_kick_Enemy:
                        case PvpBattleAnimationManager.AnimationAttackType.Player_kick_Enemy:
                            if (animationManager.GetEnemyHp() <= 1)
                            {
                                listLogs.RemoveAt(0);
                                return;
                            }
                            break;
                    }
                }

                //просчет анимации
                if (listLogs[i].message != null)
                {
                    // Messages and their types sit in parallel lists, so they are added together
                    // to keep the indexes aligned.
                    newAnimation.messegeList.Add(listLogs[i].message);
                    newAnimation.messegeTypeList.Add(listLogs[i].messageType);
                }

                if (listLogs[i].bigMessage != null)
                {
                    newAnimation.bigMessegeList.Add(listLogs[i].bigMessage);
                }

                // These four only set a flag; the entry is removed below without playing anything,
                // and the flag rides on the next ordinary move.
                if (listLogs[i].aType == ActionType.Rage)
                {
                    newAnimation.isRage = true;
                }
                else if (listLogs[i].aType == ActionType.Punch)
                {
                    newAnimation.isPunch = true;
                }
                else if (listLogs[i].aType == ActionType.Protect)
                {
                    newAnimation.isProtect = true;
                }
                else if (listLogs[i].aType == ActionType.Block)
                {
                    newAnimation.isBlock = true;
                }
                else
                {
                    //обычный ход
                    newAnimation.damage = listLogs[i].damage;
                    newAnimation.health = listLogs[i].health;
                    newAnimation.player_name = listLogs[i].player_name;
                    newAnimation.target_name = listLogs[i].target_name;

                    newAnimation.attackType = listLogs[i].attackType;

                    // A null targetInfo leaves the pending animation's current value in place.
                    if (listLogs[i].targetInfo != null)
                    {
                        newAnimation.targetInfo = listLogs[i].targetInfo;
                    }

                    if (listLogs[i].aType == ActionType.Attack)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Attack;
                    }
                    else if (listLogs[i].aType == ActionType.Kill)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Kill;
                    }
                    else if (listLogs[i].aType == ActionType.Win)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Win;
                    }
                    else if (listLogs[i].aType == ActionType.Lose)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Lose;
                    }
                    else if (listLogs[i].aType == ActionType.Switch)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Switch;
                    }
                    else if (listLogs[i].aType == ActionType.Dodge)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Dodge;
                    }
                    else if (listLogs[i].aType == ActionType.Evade)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Evade;
                    }
                    else if (listLogs[i].aType == ActionType.NewEnemy)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.NewEnemy;
                    }
                    else if (listLogs[i].aType == ActionType.Message)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Message;
                    }
                    else if (listLogs[i].aType == ActionType.Healing)
                    {
                        newAnimation.animType = PvpBattleAnimationManager.AnimationType.Healing;
                    }

                    // Dropping the object after playing means the next entry starts a fresh
                    // animation with no leftover flags or messages.
                    animationManager.PlayAnimation(newAnimation);
                    newAnimation = null;
                }

                // The handled entry is removed at index i, which is the chosen Evade rather than
                // the head when an Evade exists.
                listLogs.RemoveAt(i);
            }
        }

        /// <summary>
        /// Sums the positive damage still queued against the player, counting a null or empty
        /// target as the player; damage of 5 to the player plus 3 to an empty target gives 8.
        /// </summary>
        public int CalculatePlayerHp()
        {
            int num = 0;

            foreach (LogElement element in listLogs)
            {
                if (element.target_name == null || element.target_name.Length < 1 ||
                    element.target_name == GameCore.Data.Player.player_name)
                {
                    if (element.damage > 0)
                        num += element.damage;
                }
            }

            return num;
        }

        /// <summary>
        /// Same sum for one named target; damage of zero or less is ignored.
        /// </summary>
        public int CalculateEnemyHp(string EnemyName)
        {
            int num = 0;

            foreach (LogElement element in listLogs)
            {
                if (element.target_name == EnemyName && element.damage > 0)
                {
                    num += element.damage;
                }
            }

            return num;
        }

        private void OnDisable()
        {
            // Drops anything still queued and zeroes the shared counters so the next battle starts
            // from an empty log.
            listLogs.Clear();
            Vnum_add = 0;
            Vnum_get = 0;
        }

        /// <summary>
        /// Returns true if a Win or Lose entry is waiting anywhere in the queue, not only at the
        /// head.
        /// </summary>
        public bool HasLoseWinAnimation()
        {
            foreach (LogElement element in listLogs)
            {
                if (element.aType == ActionType.Win ||
                    element.aType == ActionType.Lose)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
