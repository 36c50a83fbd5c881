/*
 * A component with no members; it acts only by being attached.
 */
namespace GameCore.Tools.GameLocalization
{
    using UnityEngine;

    public class DoNotLocalize : MonoBehaviour 
    {
    }
}
