/*
 * Shows a slot's life total as orbs. Count turns on one orb per 100 points, and Update, which also
 * runs in the editor, recolours every orb with LifeOrbsColor each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    [ExecuteInEditMode]
    public class MainScreenPlayMenuSlotsItemLife : MonoBehaviour
    {
        #region Public Field(s)
        
        public RawImage[] LifeOrbs;
        public Color LifeOrbsColor = Color.white;

        #endregion

        #region Unity A-Method(s)
        
        private void Update()
        {
            for (int i = 0; i < LifeOrbs.Length; ++i)
                LifeOrbs[i].color = LifeOrbsColor;
        }
        
        #endregion
    
        #region Properties
        
        public int Count
        {
            set
            {
                // Integer division drops partial orbs, e.g. 350 → 3 orbs shown.
                var cursor = value / 100;

                for (int i = 0; i < LifeOrbs.Length; ++i)
                    LifeOrbs[i].gameObject.SetActive(i < cursor);
            }
        }
        #endregion
    }
}
