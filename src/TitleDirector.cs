using UnityEngine;

public class TitleDirector : MonoBehaviour
{
    // The title screen's choice: "Story" or "Challenge"
    public static string game_mode = "Story";
}
