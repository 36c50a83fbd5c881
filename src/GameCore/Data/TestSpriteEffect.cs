/*
 * Drives the "_BlendFactor" float of the assigned material with Time.time every frame, using the
 * property ID cached in Awake; material must be assigned before the first Update.
 */
using GameCore.UI.Common;
using GameCore.Common;
using MiniJSON;
using I2.Loc;
using GameCore.Data;
using UnityEngine;

namespace GameCore.Data
{
    public class TestSpriteEffect : MonoBehaviour
    {
        public Material material;

        public float max_value = 1f;
        public float min_value = 0f;
        public float cicle_length = 5f;

        private float time = 0f;
        private int nameID;

        void Awake()
        {
            nameID = Shader.PropertyToID("_BlendFactor");
        }

        void Update()
        {
            material.SetFloat(nameID, Time.time);
        }
    }
}
