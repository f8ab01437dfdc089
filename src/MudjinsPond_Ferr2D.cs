/*
 * Starts the looping animation of the pond's left and right edge pieces at a random point in the
 * cycle, so separate ponds do not animate in step; it also runs in the editor.
 */
using UnityEngine;

namespace Pankapu
{
[ExecuteInEditMode]
public class MudjinsPond_Ferr2D : MonoBehaviour 
{
    public Ferr2DT_PathTerrain Ferr2D;
    public Transform LeftSide;
    public Transform RightSide;
    public Transform[] Middle;
    public GameObject MiddlePrefab;
    public Vector2 LeftSideOffset = Vector2.zero;
    public Vector2 RightSideOffset = Vector2.zero;
    public Vector2 MiddleOffset = Vector2.zero;
    public float MiddleWidth = 3f;

    private void Start()
    {
        if (LeftSide.gameObject.activeInHierarchy)
        {
            // Layer -1 plays the first state named Loop; inactive sides are skipped.
            LeftSide.GetComponent<Animator>().Play("Loop", -1, UnityEngine.Random.Range(0f, 1f));            
        }
        if (RightSide.gameObject.activeInHierarchy)
        {
            RightSide.GetComponent<Animator>().Play("Loop", -1, UnityEngine.Random.Range(0f, 1f));            
        }
    }

    private void OnDestroy()
    {
        Ferr2D = null;
        LeftSide = null;
        RightSide = null;
        Middle = null;
        MiddlePrefab = null;
    }
}
}
