/*
 * Spawns score pop-ups by copying one of three templates at a world position. The combo copy gets
 * text such as "3 COMBO +300" for combo 3 and point 300, so its template needs a TextMesh.
 */
using UnityEngine;

public class ScoreController : MonoBehaviour
{
    public GameObject normal_point;
    public GameObject combo_point;
    public GameObject bomb_point;

    public void NormalPoint(Vector3 position)
    {
        Instantiate(normal_point, position, Quaternion.identity);
    }

    public void ComboPoint(Vector3 position, int combo, int point)
    {
        GameObject popup = Instantiate(combo_point, position, Quaternion.identity);
        popup.GetComponent<TextMesh>().text = combo + " COMBO +" + point;
    }

    public void BombPoint(Vector3 position)
    {
        Instantiate(bomb_point, position, Quaternion.identity);
    }
}
