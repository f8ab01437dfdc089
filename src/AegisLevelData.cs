/*
 * Asset that holds the action list for one aegis level; AegisData.Levels holds these.
 */
using UnityEngine;

namespace Pankapu
{
    public class AegisLevelData : ScriptableObject
    {
        public ActionDataList ActionList;
    }
}
