using UnityEngine;

/// <summary>The base of every mini-game: Die() ends the game.</summary>
public class CustomMainGameScript : MonoBehaviour
{
    public void Die()
    {
        Destroy(gameObject);
    }
}

namespace EduUtils.Extensions
{
}

namespace EduUtils.Common
{
}

namespace EduUtils.Math
{
}

namespace EduUtils.Util
{
}

namespace EduUtils.Interface.DataTransfer
{
}

namespace EduUtils.Visual.Text
{
}
