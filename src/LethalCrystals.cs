/*
 * Fills ObjectContainer with a row of crystal prefabs exactly Size units wide and sizes a box
 * collider to match. Objects_1 pieces take one unit, placed at the cursor plus 0.5. Objects_2
 * pieces take two, placed at the cursor plus 1. The row starts and ends with a one-unit piece, and
 * the middle pattern depends on Size. Reseeding with RandomSeed makes a given seed pick the same
 * prefabs.
 */
using UnityEngine;

namespace Pankapu
{
  [ExecuteInEditMode]
  public class LethalCrystals : GameElement
  {
    public int RandomSeed;
    public int Size = 6;

    public BoxCollider2D Collider;
    public float ColliderHeight = 1.0f;

    public Transform ObjectContainer;
    public GameObject[] Objects_1;
    public GameObject[] Objects_2;

    public bool SnapEnabled = true;

    protected override void Awake ()
    {
      base.Awake ();
      updateColliderSize ();
    }

    protected override void OnDestroy ()
    {
      base.OnDestroy ();
      Collider = null;
      ObjectContainer = null;
      Objects_1 = null;
      Objects_2 = null;
    }

    void updateSize ()
    {
      // Reseeds Unity's shared generator, so each Random.Range below repeats for a given
      // RandomSeed.
      Random.InitState (RandomSeed);

      updateColliderSize ();

      // Removes from the last child down so the remaining indices stay valid.
      for (int i = ObjectContainer.childCount - 1; i >= 0; i--)
      {
        DestroyImmediate (ObjectContainer.GetChild (i).gameObject);
      }

      var go1 = Instantiate (Objects_1[Random.Range (0, Objects_1.Length)]);
      go1.transform.SetParent (ObjectContainer, false);
      go1.transform.localPosition = new Vector3 (-Size * 0.5f + 0.5f, 0);

      float localX = -Size * 0.5f + 1f;

      // Size 7 has 6 % 3 == 0, so four pieces alternate 2,1,2,1 after the first one, and the
      // cursor ends at 3.5, the right edge.
      if ((Size - 1) % 3 == 0)
      {
        var levelOf2 = Mathf.FloorToInt ((Size - 1) / 1.5f);

        for (int i = 0; i < levelOf2; i++)
        {
          if (i % 2 == 0)
          {
            var go = Instantiate (Objects_2[Random.Range (0, Objects_2.Length)]);
            go.transform.SetParent (ObjectContainer, false);
            go.transform.localPosition = new Vector3 (localX + 1, 0);
            localX += 2f;
          }
          else
          {
            var go = Instantiate (Objects_1[Random.Range (0, Objects_1.Length)]);
            go.transform.SetParent (ObjectContainer, false);
            go.transform.localPosition = new Vector3 (localX + 0.5f, 0);
            localX += 1f;
          }
        }
      }
      else if ((Size - 1) % 2 == 0)
      {
        // Size 9 gives 7/2 = 3 two-unit pieces: one before and two after a middle one-unit piece,
        // then a closing one, totalling 1+2+1+4+1 = 9.
        var levelOf22 = (Size - 2) / 2;

        int i = 0;
        for (; i < levelOf22 / 2; i++)
        {
          var go = Instantiate (Objects_2[Random.Range (0, Objects_2.Length)]);
          go.transform.SetParent (ObjectContainer, false);
          go.transform.localPosition = new Vector3 (localX + 1, 0);
          localX += 2f;
        }

        var go2 = Instantiate (Objects_1[Random.Range (0, Objects_1.Length)]);
        go2.transform.SetParent (ObjectContainer, false);
        go2.transform.localPosition = new Vector3 (localX + 0.5f, 0);
        localX += 1f;

        for (int j = i; j < levelOf22; j++)
        {
          var go = Instantiate (Objects_2[Random.Range (0, Objects_2.Length)]);
          go.transform.SetParent (ObjectContainer, false);
          go.transform.localPosition = new Vector3 (localX + 1, 0);
          localX += 2f;
        }

        var go4 = Instantiate (Objects_1[Random.Range (0, Objects_1.Length)]);
        go4.transform.SetParent (ObjectContainer, false);
        go4.transform.localPosition = new Vector3 (localX + 0.5f, 0);
      }
      else
      {
        // Remaining even sizes: Size 6 gives two two-unit pieces between the one-unit ends, 1+4+1
        // = 6.
        var levelOf2 = (Size - 2) / 2;

        for (int i = 0; i < levelOf2; i++)
        {
          var go = Instantiate (Objects_2[Random.Range (0, Objects_2.Length)]);
          go.transform.SetParent (ObjectContainer, false);
          go.transform.localPosition = new Vector3 (localX + 1, 0);
          localX += 2f;
        }

        var go3 = Instantiate (Objects_1[Random.Range (0, Objects_1.Length)]);
        go3.transform.SetParent (ObjectContainer, false);
        go3.transform.localPosition = new Vector3 (localX + 0.5f, 0);
      }
    }

    void updateColliderSize ()
    {
      // The collider spans Size by ColliderHeight and is offset up by half, so its bottom edge
      // sits at local y 0.
      Collider.size = new Vector2 (Size, ColliderHeight);
      Collider.offset = new Vector2 (0, ColliderHeight * 0.5f);
    }
  }
}
