// Stand-in for NGUI's UIPlaySound (the library is not available): the clip that its object plays
// when clicked. There is no sound output; the clip is kept.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
}
