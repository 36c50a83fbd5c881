/*
 * Drives a scene that regenerates a dressed maniken while UI effects play. Awake loads toggle and
 * choice values from PlayerPrefs and wires each settings button to flip or cycle its value, save
 * it and refresh the button visuals. OnAttack plays the enabled effects and asks the shared
 * TestUnloadTextures instance to dress the figure with a random avatar image, either before or
 * after the effects finish. It polls until the result reports it is updated, then plays the tweens
 * back. The bool flags are written only by UpdateBools, which reloads them from PlayerPrefs.
 */
using System.Collections;
using UnityEngine;

namespace GameCore.Tests
{
    public class ManikenPerformanceTest : MonoBehaviour, GameCore.UI.Common.UIRootNode
    {
        public GameCore.UI.Maniken.UIManikenMasterNGUI ManikenMaster;
        public GameCore.UI.Maniken.UIManikenMasterNGUI ManikenMaster_mini;
        
        /// <summary>
        /// Taken from the shared game state in Awake. Update reads its IsReady flag, and the attack
        /// coroutine asks it to build each dressed maniken.
        /// </summary>
        TestUnloadTextures TUT;
        bool Is_iOS = false;
        public bool Is_NoodeMan;
        /// <summary>
        /// Starts false, but UpdateBools in Awake replaces it with the stored value, which defaults
        /// to true when the key was never saved.
        /// </summary>
        bool Is_UnloadBetweenScenes = false;

        /// <summary>
        /// Index into Str_load_type, restored from the load_type pref in Awake and cycled by its
        /// button; UpdateButtons indexes the label array with it directly.
        /// </summary>
        int V_load_type = 0;
        /// <summary>
        /// Restored from the texture_size pref in Awake and cycled by its own button, in the same
        /// way as V_load_type.
        /// </summary>
        int V_texture_size = 0; // 0 - 512х512, 1 - 256х256, 2 - 128х128

        public UI2DSpriteAnimation BangAnim;
        public TweenPosition TPosition;
        public TweenScale TScale;
        public TweenAlpha TAlpha;
        public Animator PuppetAnim;
        public UIButton Btn_Moving;
        /// <summary>
        /// Pool of 24 avatar image sources: twelve ending in avatar0, followed by the same twelve
        /// ending in avatar1. GetWearString picks from it at random.
        /// </summary>
        string[] wear_strings = 
        {
            "http://avatars.example/maneken/b_wb_130_131_132_133_134_135_136_137_2014864436_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_82_83_84_85_86_87_88_89_2394896796_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_42_43_44_45_46_47_48_49_3033522038_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_1_2_3_4_5_6_7_8_840028983_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_138_139_140_141_142_143_144_145_2029941116_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_90_91_92_93_94_95_96_97_1785760678_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_50_51_52_53_54_55_56_57_1342205260_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_9_10_11_12_13_14_15_16_2479923341_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_146_147_148_149_150_151_152_153_3560220321_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_98_99_100_101_102_103_104_105_1499796561_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_58_59_60_61_62_63_64_65_3798480341_avatar0.jpg?1.2",
            "http://avatars.example/maneken/b_wb_17_18_19_21_22_23_24_25_3851338871_avatar0.jpg?1.2",

            "http://avatars.example/maneken/b_wb_130_131_132_133_134_135_136_137_2014864436_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_82_83_84_85_86_87_88_89_2394896796_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_42_43_44_45_46_47_48_49_3033522038_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_1_2_3_4_5_6_7_8_840028983_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_138_139_140_141_142_143_144_145_2029941116_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_90_91_92_93_94_95_96_97_1785760678_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_50_51_52_53_54_55_56_57_1342205260_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_9_10_11_12_13_14_15_16_2479923341_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_146_147_148_149_150_151_152_153_3560220321_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_98_99_100_101_102_103_104_105_1499796561_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_58_59_60_61_62_63_64_65_3798480341_avatar1.jpg?1.2",
            "http://avatars.example/maneken/b_wb_17_18_19_21_22_23_24_25_3851338871_avatar1.jpg?1.2"
        };
        /// <summary>
        /// Last value returned by GetWearString; null until the first call.
        /// </summary>
        string wear_string_current;
        /// <summary>
        /// Draws random entries until one differs from the previous result, so two calls in a row
        /// never return the same image. Random.Range with int bounds excludes the upper bound, so
        /// indices run 0 to 23. On the first call the current value is null, which no entry equals,
        /// so the first draw is kept. The loop relies on the pool holding at least two distinct
        /// entries.
        /// </summary>
        string GetWearString()
        {
            string s = wear_string_current;
            while (s == wear_string_current)
            {
                s = wear_strings[Random.Range(0, wear_strings.Length)];
            }
            wear_string_current = s;
            return s;
        }

        /// <summary>
        /// Each Is_* flag below mirrors a PlayerPrefs key of the same role; the initial true values
        /// are overwritten by UpdateBools in Awake.
        /// </summary>
        bool Is_MovingAnim = true;

        public UIButton Btn_Position;
        bool Is_PositionAnim = true;

        public UIButton Btn_Scale;
        bool Is_ScaleAnim = true;

        public UIButton Btn_Alpha;
        bool Is_AlphaAnim = true;

        public UIButton Btn_BangAnim;
        bool Is_BangAnim = true;

        public UIButton Btn_load_type;
        public UIButton Btn_texture_size;
        public UIButton Btn_android_format;
        public UIButton Btn_a_header;
        bool Is_a_Header = true;

        public UIButton Btn_a_footer;
        bool Is_a_Footer = true;

        public UIButton Btn_a_parallax;
        bool Is_a_Parallax = true;

        public UIButton Btn_unload_mode;
        public UIButton Btn_preload;
        bool Is_Preload = true;

        public GameObject Obj_button_attack;

        /// <summary>
        /// Six labels for the load mode cycle; the array length is the wrap point for V_load_type,
        /// so values run 0 to 5.
        /// </summary>
        string[] Str_load_type =
        {
            "Синхронный 1/кадр",
            "Синхронный через кадр",
            "Синхронный все/кадр",
            "Синхронный адаптивный",
            "Асинхронный последовательный",
            "Асинхронный параллельный"
        };

        /// <summary>
        /// Three size labels in the order noted on V_texture_size; the array length bounds that
        /// index to 0 through 2.
        /// </summary>
        string[] Str_texture_size =
        {
            "512x512",
            "256x256",
            "128x128"
        };

        public UILabel Label_time;

        TestUnloadTextures.ManikenClass new_maniken; // генерируемый кук - модельт
        TestUnloadTextures.ManikenClass Maniken_class; // кук, надетый на фигуру

        /// <summary>
        /// Runs every frame, so the attack button shows at half opacity whenever TUT reports it is
        /// not ready and returns to full opacity once it is.
        /// </summary>
        void Update()
        {
            if (!TUT.IsReady)
            {
                Obj_button_attack.GetComponent<UIWidget>().alpha = 0.5f;
            }
            else
            {
                Obj_button_attack.GetComponent<UIWidget>().alpha = 1;
            }
        }

        /// <summary>
        /// Order matters here. UpdateBools must run before the AwakeButton calls, because each call
        /// captures the flag's value at that moment as its starting state. UpdateButtons runs last,
        /// so every button shows the loaded state.
        /// </summary>
        void Awake()
        {
            // Awake runs before the first Update, so TUT is set before Update first reads IsReady.
            TUT = GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Is_iOS = true;
            }

            // The android format button is hidden if it starts active and gets no click handler
            // here.
            if (Btn_android_format.gameObject.activeSelf) Btn_android_format.gameObject.SetActive(false);

            UpdateBools();

            // Stored indices are used as loaded; the cycle handlers below only ever save values
            // inside the label array bounds.
            V_load_type = PlayerPrefs.GetInt("load_type", 0);
            V_texture_size = PlayerPrefs.GetInt("texture_size", 0);

            AwakeButton(Btn_Moving, Is_MovingAnim, "MovingAnim");
            AwakeButton(Btn_Position, Is_PositionAnim, "PositionAnim");
            AwakeButton(Btn_Scale, Is_ScaleAnim, "ScaleAnim");
            AwakeButton(Btn_Alpha, Is_AlphaAnim, "AlphaAnim");
            AwakeButton(Btn_BangAnim, Is_BangAnim, "BangAnim");
            AwakeButton(Btn_a_footer, Is_a_Footer, "a_Footer");
            AwakeButton(Btn_a_header, Is_a_Header, "a_Header");
            AwakeButton(Btn_a_parallax, Is_a_Parallax, "a_Parallax");
            AwakeButton(Btn_unload_mode, Is_UnloadBetweenScenes, "UnloadBetweenScenes");
            AwakeButton(Btn_preload, Is_Preload, "Is_Preload");

            // Clearing first removes any handlers set in the inspector, so only this cycle runs on
            // click.
            Btn_load_type.onClick.Clear();
            EventDelegate.Add(Btn_load_type.onClick, () =>
            {
                V_load_type++;
                // Example: at 5 a click gives 6, which equals the six-entry length and wraps to 0.
                // The new index is saved before the label is refreshed.
                if (V_load_type == Str_load_type.Length) V_load_type = 0;
                PlayerPrefs.SetInt("load_type", V_load_type);
                UpdateButtons();
            });
            Btn_texture_size.onClick.Clear();
            EventDelegate.Add(Btn_texture_size.onClick, () =>
            {
                V_texture_size++;
                // With three sizes, index 2 wraps back to 0 on the next click.
                if (V_texture_size == Str_texture_size.Length) V_texture_size = 0;
                PlayerPrefs.SetInt("texture_size", V_texture_size);
                UpdateButtons();
            });            

            UpdateButtons();
        }
        /// <summary>
        /// Each call starts a new AttackAnimation_new coroutine on this component.
        /// </summary>
        public void OnAttack()
        {
            StartCoroutine(AttackAnimation_new());
        }
        /// <summary>
        /// Starts the enabled effects and may request the dressed figure at once. It then waits for
        /// the effects, requests the figure if it has not already done so, and polls until TUT
        /// marks the result updated. Finally it plays the tweens forward and waits for them.
        /// </summary>
        IEnumerator AttackAnimation_new()
        {
            // Запускаем групповые анимации
            if (Is_BangAnim)
            {
                BangAnim.ResetToBeginning();
                BangAnim.Play();
            }
            if (Is_PositionAnim)
            {
                // Setting the factor to 1 and the value to the "to" end before PlayReverse makes
                // each tween run from "to" back to "from", even if it was mid-play from an earlier
                // attack.
                TPosition.tweenFactor = 1;
                TPosition.value = TPosition.to;
                TPosition.PlayReverse();
            }
            if (Is_ScaleAnim)
            {
                TScale.tweenFactor = 1;
                TScale.value = TScale.to;
                TScale.PlayReverse();
            }
            if (Is_AlphaAnim)
            {
                TAlpha.tweenFactor = 1;
                TAlpha.value = TAlpha.to;
                TAlpha.PlayReverse();
            }

            // Запускаем асинхронную генерацию надетого кука
            float time_anim_start = Time.time;
            // This pref holds the same value as Is_Preload, which UpdateBools loads from it. With
            // preload on, the figure is requested before the wait, so generation overlaps the
            // effects.
            if (PlayerPrefs.GetInt("Is_Preload", 1) == 1)
            {
                Maniken_class = TUT.WearAvatar(ManikenMaster, ManikenMaster_mini, GetWearString(), 1);
                Maniken_class.can_replace = false; // запрещаем заменять кука, потому что после окончания таймера точно идет замена на нового
            }

            // Ждем пока проиграется анимация
            if (Is_BangAnim || Is_PositionAnim || Is_ScaleAnim || Is_AlphaAnim)
            {
                // Time.time only advances between frames, and no yield has happened since
                // time_anim_start was taken, so the difference is 0 and the wait is 0.35 s.
                float Time_wait = Time.time - time_anim_start + 0.35f;
                if (Time_wait > 0)
                {
                    yield return new WaitForSeconds(Time_wait);
                }
            }
            // Lifts the replace lock set in the preload branch once the effects are over.
            // Maniken_class is null when preload is off and no attack has dressed the figure yet.
            if (Maniken_class != null) Maniken_class.can_replace = true;

            if (PlayerPrefs.GetInt("Is_Preload", 1) == 0)
            {
                // With preload off, the figure is requested only after the effects have finished.
                Maniken_class = TUT.WearAvatar(ManikenMaster, ManikenMaster_mini, GetWearString(), 1);
            }
            // Ждем пока сгенерится новый кук
            while (Maniken_class != null && !Maniken_class.is_updated)
            {
                // Polls every 0.05 s. The loop is skipped when WearAvatar returned null; otherwise
                // it keeps polling until is_updated becomes true.
                yield return new WaitForSeconds(0.05f);
            }

            // Запускаем обратную анимацию
            if (Is_PositionAnim) TPosition.PlayForward();
            if (Is_ScaleAnim) TScale.PlayForward();
            if (Is_AlphaAnim) TAlpha.PlayForward();

            // Ждем пока выиграется нужная часть анимации
            if (Is_PositionAnim || Is_ScaleAnim || Is_AlphaAnim)
            {
                // Uses the same 0.35 s as the first wait. The bang sprite is not waited for, since
                // it plays no reverse step.
                yield return new WaitForSeconds(0.35f);
            }
        }

        /// <summary>
        /// bool_var is a parameter copy captured by the lambda, so each click flips that copy, not
        /// the field. The new value is saved under PPref, and UpdateBools then copies it into the
        /// matching field. PPref must be the key UpdateBools reads for that flag. Example: with
        /// Is_Preload true, the first click stores 0 and Is_Preload becomes false; the second click
        /// stores 1.
        /// </summary>
        void AwakeButton(UIButton Btn, bool bool_var, string PPref)
        {
            Btn.onClick.Clear();
            EventDelegate.Add(Btn.onClick, () =>
            {
                bool_var = !bool_var;
                if(bool_var) PlayerPrefs.SetInt(PPref, 1);
                else PlayerPrefs.SetInt(PPref, 0);
                UpdateBools();
                UpdateButtons();
            });
        }
        /// <summary>
        /// The puppet Animator runs only while the moving flag is on. Each toggle button's first
        /// child widget is at full opacity when on and 0.65 when off. The two cycle buttons show
        /// their current text in the child named Label.
        /// </summary>
        void UpdateButtons()
        {
            PuppetAnim.enabled = Is_MovingAnim;
            Btn_Moving.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_MovingAnim ? 1f : 0.65f;
            Btn_Position.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_PositionAnim ? 1f : 0.65f;
            Btn_Scale.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_ScaleAnim ? 1f : 0.65f;
            Btn_Alpha.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_AlphaAnim ? 1f : 0.65f;
            Btn_BangAnim.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_BangAnim ? 1f : 0.65f;
            Btn_a_footer.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_a_Footer ? 1f : 0.65f;
            Btn_a_header.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_a_Header ? 1f : 0.65f;
            Btn_a_parallax.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_a_Parallax ? 1f : 0.65f;
            Btn_unload_mode.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_UnloadBetweenScenes ? 1f : 0.65f;
            Btn_preload.transform.GetChild(0).GetComponent<UIWidget>().alpha = Is_Preload ? 1f : 0.65f;

            Btn_load_type.transform.Find("Label").GetComponent<UILabel>().text = Str_load_type[V_load_type];
            Btn_texture_size.transform.Find("Label").GetComponent<UILabel>().text = Str_texture_size[V_texture_size];
        }
        /// <summary>
        /// Each key defaults to 1 when missing, so on first run every flag becomes true, including
        /// Is_UnloadBetweenScenes. Only a stored 0 means off; any other stored number means on.
        /// </summary>
        void UpdateBools()
        {
            if (PlayerPrefs.GetInt("MovingAnim", 1) == 0)
            {
                Is_MovingAnim = false;
            }
            else
            {
                Is_MovingAnim = true;
            }
            if (PlayerPrefs.GetInt("PositionAnim", 1) == 0)
            {
                Is_PositionAnim = false;
            }
            else
            {
                Is_PositionAnim = true;
            }
            if (PlayerPrefs.GetInt("ScaleAnim", 1) == 0)
            {
                Is_ScaleAnim = false;
            }
            else
            {
                Is_ScaleAnim = true;
            }
            if (PlayerPrefs.GetInt("AlphaAnim", 1) == 0)
            {
                Is_AlphaAnim = false;
            }
            else
            {
                Is_AlphaAnim = true;
            }
            if (PlayerPrefs.GetInt("BangAnim", 1) == 0)
            {
                Is_BangAnim = false;
            }
            else
            {
                Is_BangAnim = true;
            }
            if (PlayerPrefs.GetInt("a_Footer", 1) == 0)
            {
                Is_a_Footer = false;
            }
            else
            {
                Is_a_Footer = true;
            }
            if (PlayerPrefs.GetInt("a_Header", 1) == 0)
            {
                Is_a_Header = false;
            }
            else
            {
                Is_a_Header = true;
            }
            if (PlayerPrefs.GetInt("a_Parallax", 1) == 0)
            {
                Is_a_Parallax = false;
            }
            else
            {
                Is_a_Parallax = true;
            }
            if (PlayerPrefs.GetInt("UnloadBetweenScenes", 1) == 0)
            {
                Is_UnloadBetweenScenes = false;
            }
            else
            {
                Is_UnloadBetweenScenes = true;
            }
            if (PlayerPrefs.GetInt("Is_Preload", 1) == 0)
            {
                Is_Preload = false;
            }
            else
            {
                Is_Preload = true;
            }
        }
    }
}
