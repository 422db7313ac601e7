/*
 * Config asset type for souls; ConfigLocator registers its label among the multiple configs.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Souls
{
    [CreateAssetMenu(fileName = "Soul", menuName = "Configs/Soul")]
    [Config("Configs/Soul", true, false)]
    public class Soul : ScriptableObject
    {
    }
}
