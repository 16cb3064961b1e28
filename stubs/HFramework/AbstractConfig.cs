// Stand-in for HFramework's config base (HFramework.Config): a plain ScriptableObject base; not HFramework's code.
using UnityEngine;

namespace HFramework.Config
{
    /// <summary>Base of the configs that HApi.Utils.GetConfig loads from JSON.</summary>
    public abstract class AbstractConfig : ScriptableObject
    {
    }
}
