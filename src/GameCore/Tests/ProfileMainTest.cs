/*
 * Shows a two-trophy set in the large trophy panel, hides it two seconds later, and after two more
 * seconds shows a three-trophy set. RunTrophyBigListTest starts the coroutine that builds both
 * lists and drives the panel.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Tests
{
    using GameCore.UI.ProfileMain;

    public class ProfileMainTest : MonoBehaviour
    {
        public UIProfileMain profile_main;
        public UIProfileMain_trophies trophies;

        public void RunTrophyBigListTest()
        {
            StartCoroutine(TrophyBigListTestProcess());
        }

        /// <summary>
        /// The first two trophy objects are added to both lists, so both arrays hold the same
        /// instances for ids 1 and 2. Only the second list gets id 3, giving a two-item panel and
        /// then a three-item panel.
        /// </summary>
        private IEnumerator TrophyBigListTestProcess()
        {
            List<UIProfileMain_trophies.PanelData_trophies> test_trophies_1 = new List<UIProfileMain_trophies.PanelData_trophies>();
            List<UIProfileMain_trophies.PanelData_trophies> test_trophies_2 = new List<UIProfileMain_trophies.PanelData_trophies>();

            UIProfileMain_trophies.PanelData_trophies item = new UIProfileMain_trophies.PanelData_trophies();
            item.name = "Трофей 1";
            item.id = 1;
            item.description = "Очень крутой трофей номер 1";
            item.bonus_stats = 1;
            item.bonus_silver = 2;
            item.bonus_exp = 3;
            item.bonus_diamond = 4;

            test_trophies_1.Add(item);
            test_trophies_2.Add(item);

            // Reassigning item creates a new object and leaves the one already added to both lists
            // unchanged.
            item = new UIProfileMain_trophies.PanelData_trophies();
            item.name = "Трофей 2";
            item.id = 2;
            item.description = "Очень крутой трофей номер 2";
            item.bonus_stats = 1;
            item.bonus_silver = 2;
            item.bonus_exp = 3;
            item.bonus_diamond = 4;
            test_trophies_1.Add(item);
            test_trophies_2.Add(item);

            item = new UIProfileMain_trophies.PanelData_trophies();
            item.name = "Трофей 3";
            item.id = 3;
            item.description = "Очень крутой трофей номер 3";
            item.bonus_stats = 1;
            item.bonus_silver = 2;
            item.bonus_exp = 3;
            item.bonus_diamond = 4;
            test_trophies_2.Add(item);



            // Both calls pass the current player name from GameCore.Data.Player; ToArray gives the
            // panel a new array each time.
            trophies.InitBigPanel(test_trophies_1.ToArray(), GameCore.Data.Player.player_name);

            yield return new WaitForSeconds(2);

            trophies.HideBigPanel();

            yield return new WaitForSeconds(2);

            // The coroutine ends here and leaves the second panel shown.
            trophies.InitBigPanel(test_trophies_2.ToArray(), GameCore.Data.Player.player_name);


        }
    }
}
