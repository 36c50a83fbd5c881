/*
 * Dresses a layered avatar from an image URL. WearAvatar first clears the sprite of every child of
 * the target. If a path segment equals "maneken", it splits the file name that follows at
 * underscores into ten fields. Each field goes to SetSprite, which loads a sprite from Resources
 * under "Maneken/" into the child with the matching name and stacks the layers at increasing
 * depths above the target widget. The static Instance is simply the last component whose Awake
 * ran.
 */
using UnityEngine;

namespace GameCore.Tools {
    public class CharacterImgHelp : MonoBehaviour {
        private static CharacterImgHelp manager;

        public GameObject Prefab_Avatar_onScene;

        public static CharacterImgHelp Instance {
            get {
                return manager;
            }
        }

        void Awake() {
            // Each Awake overwrites the static, so with several components the latest one wins.
            // Instance is null until any Awake has run.
            manager = this;
        }

        public static void WearAvatar(string url, GameObject Obj_img) {

            // Every direct child must carry a UI2DSprite, or this line throws.
            foreach (Transform g in Obj_img.transform) {
                g.GetComponent<UI2DSprite>().sprite2D = null;
            }

            string ss = string.Empty;
            int i = 0;
            // Reads the path segments between slashes and stops on the slash right after a
            // "maneken" segment, leaving i at that slash.
            for (; i < url.Length; i++) {
                if (url[i] == '/') {
                    if (ss == "maneken") {
                        break;
                    } else {
                        ss = string.Empty;
                    }
                } else {
                    ss += url[i];
                }
            }

            if (ss == "maneken") {
                string[] s = new string[10];
                int e = 0;
                // Skips that slash so that parsing starts at the file name.
                i++;
                // Splits fields on '_' up to the first '.'. Past ten fields the array shifts left,
                // so the last ten are kept. Example: "h_s_a_g_p_b_w1_w2_x_k7.png" gives s[0] "h"
                // through s[9] "k7".
                for (; i < url.Length; i++) {
                    if (url[i] == '_') {
                        if (e < 9) {
                            e++;
                        } else {
                            for (int j = 0; j < 9; j++) {
                                s[j] = s[j + 1];
                            }
                            s[9] = string.Empty;
                        }
                    } else if (url[i] == '.') {
                        break;
                    } else {
                        if (s[e] == null) {
                            s[e] = string.Empty;
                        }
                        s[e] += url[i];
                    }
                }

                ss = string.Empty;
                s[8] = string.Empty;
                // Keeps only the last character of field nine ("k7" becomes "7"), which then names
                // both the sprite folder and the body. With fewer than ten fields s[9] is null and
                // this line throws.
                s[9] = s[9][s[9].Length - 1].ToString();
                e = 0;
                for (; e < s.Length; e++) {
                    ss += s[e] + "___";
                }

                int depth = Obj_img.GetComponent<UIWidget>().depth;
                // The cloak reuses field two with a "_b" suffix and sits lowest. Each later layer
                // goes two depths higher.
                SetSprite(Obj_img, "Cloak", s[9] + "/" + s[2] + "_b", depth + 1);

                SetSprite(Obj_img, "Body", "avatar" + s[9], depth + 2);
                // When field four is "22", the hands layer goes below the pants; otherwise the two
                // swap depths. The other layers keep the same order in both branches.
                if (s[4] == "22") {   // nezi
                    SetSprite(Obj_img, "Hands", s[9] + "/" + s[3], depth + 4);
                    SetSprite(Obj_img, "Armor", s[9] + "/" + s[2], depth + 6);
                    SetSprite(Obj_img, "Boots", s[9] + "/" + s[5], depth + 8);
                    SetSprite(Obj_img, "Pants", s[9] + "/" + s[4], depth + 10);
                    SetSprite(Obj_img, "Head", s[9] + "/" + s[0], depth + 12);
                    SetSprite(Obj_img, "Shoulders", s[9] + "/" + s[1], depth + 14);
                    SetSprite(Obj_img, "Weapon_back", s[9] + "/" + s[7], depth + 16);
                    SetSprite(Obj_img, "Weapon_front", s[9] + "/" + s[6], depth + 18);
                } else {
                    SetSprite(Obj_img, "Pants", s[9] + "/" + s[4], depth + 4);
                    SetSprite(Obj_img, "Armor", s[9] + "/" + s[2], depth + 6);
                    SetSprite(Obj_img, "Boots", s[9] + "/" + s[5], depth + 8);
                    SetSprite(Obj_img, "Hands", s[9] + "/" + s[3], depth + 10);
                    SetSprite(Obj_img, "Head", s[9] + "/" + s[0], depth + 12);
                    SetSprite(Obj_img, "Shoulders", s[9] + "/" + s[1], depth + 14);
                    SetSprite(Obj_img, "Weapon_back", s[9] + "/" + s[7], depth + 16);
                    SetSprite(Obj_img, "Weapon_front", s[9] + "/" + s[6], depth + 18);
                }
            }
        }

        private static void SetSprite(GameObject Obj_img, string Obj, string spr, int depth) {
            // A missing child is skipped. A found child is resized to the target widget, and its
            // sprite becomes null if Resources has nothing at that path.
            Transform Obj_trans = Obj_img.transform.Find(Obj);
            if (Obj_trans != null) {
                GameObject Obj_temp = Obj_trans.gameObject;
                UI2DSprite UIS = Obj_temp.GetComponent<UI2DSprite>();
                UIS.width = Obj_img.GetComponent<UIWidget>().width;
                UIS.height = Obj_img.GetComponent<UIWidget>().height;
                UIS.depth = depth;
                UIS.sprite2D = Resources.Load<Sprite>("Maneken/" + spr);
            }
        }
    }
}
